/*
 * Help page on the script language basics. Through PECore.ISearchable it offers search a constant
 * summary and keywords, and its content comes from markup loaded in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ScriptsTab
{
    /// <summary>
    /// Interaction logic for ScriptsLanguageHelpPage.xaml
    /// </summary>
    public partial class ScriptsLanguageHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The bullets quote script words in capitals. The matching keywords below are
                // lower case, for example "сума" and "избор".
                return "Основите на езика: думите, главата, заявките към таблиците и интерфейсът.\r\n\r\n" +

                       "» СУМА ПЛОЩ ОТ МАРКИРОВКИ КЪДЕТО ...\r\n" +
                       "» ЗАГЛАВИЕ, ПОКАЗАТЕЛ, ТАБЛИЦА, ГРАФИКА\r\n" +
                       "» ИЗБОР, ПЛЪЗГАЧ, БУТОН";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "права" is also a keyword of ScriptsOverviewHelpPage, and "бутон" of
        /// ScriptsActionsHelpPage.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "език", "заявка", "сума", "маркировки", "редове", "таблица",
            "показател", "бутон", "избор", "къде", "права"
        };

        public ScriptsLanguageHelpPage()
        {
            InitializeComponent();
        }
    }
}
