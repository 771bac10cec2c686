/*
 * Help page for the script editor. It gives search a fixed summary and keyword list through
 * PECore.ISearchable and loads its markup in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ScriptsTab
{
    /// <summary>
    /// Interaction logic for ScriptsModuleHelpPage.xaml
    /// </summary>
    public partial class ScriptsModuleHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Heading, empty line, then three "» " bullets, with every line ended by "\r\n".
                return "Редакторът на скриптовете на ПЕ Скрипт.\r\n\r\n" +

                       "» Файл → Нов → Скрипт\r\n" +
                       "» Грешки на живо, подсказки (Ctrl+Space), справочник (F1)\r\n" +
                       "» Преглед върху данни, Инсталирай";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// All entries are lower case, including the key name "f5" and phrases such as "нов
        /// скрипт".
        /// </summary>
        List<string> hints = new List<string>()
        {
            "скриптове", "нов скрипт", "плъгини", "редактор", "преглед",
            "конзола", "справочник", "шаблон", "инсталирай", "f5"
        };

        public ScriptsModuleHelpPage()
        {
            InitializeComponent();
        }
    }
}
