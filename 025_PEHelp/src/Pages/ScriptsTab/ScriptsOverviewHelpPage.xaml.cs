/*
 * Help page introducing scripts. PECore.ISearchable lets a search read its summary and keywords,
 * and the constructor builds the page from its markup before any of its elements are used.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ScriptsTab
{
    /// <summary>
    /// Interaction logic for ScriptsOverviewHelpPage.xaml
    /// </summary>
    public partial class ScriptsOverviewHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Unlike the scheduling pages, lines end with "\r\n". The heading is followed by
                // an empty line and then three bullets.
                return "Скриптовете на ПЕ Скрипт (.pex) - справки, проверки и инструменти в модулите.\r\n\r\n" +

                       "» Табът Скриптове на всеки модул\r\n" +
                       "» Лична и фирмена папка, примерите на програмата\r\n" +
                       "» Мениджър: включване, права, грешки";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Both singular and plural forms are listed, such as "скрипт" and "скриптове" or "плъгин"
        /// and "плъгини". "права" is shared with ScriptsLanguageHelpPage.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "пе скрипт", "скрипт", "скриптове", "pex", "плъгин", "плъгини",
            "мениджър", "фирмена папка", "примери", "права"
        };

        public ScriptsOverviewHelpPage()
        {
            InitializeComponent();
        }
    }
}
