/*
 * Supplies the help search with the quantity-bill export page. Its summary explains the two
 * dropdown choices and the .xlsx output, its keyword list adds bill terms to the shared export
 * ones, and its title comes from the WPF page.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    public partial class KSSExportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Командата 'КСС' отваря падащ панел, от който може да бъде избран експорт на:" +
                    "\r\n- КСС, количествено стойностна сметка" +
                    "\r\n- КС, количествена сметка" +
                    "\r\n\r\nСлед стартиране на бутона, съответния шаблон с информацията се записва на отделен файл с разширение *.xlsx (формат на Excel) и на определено място от потребителя на диска.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Keywords are lowercase, including "ксс", even though the description writes it in
        /// capitals.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "експорт","експортиране","excel",

            "ксс",

            "сметка","количествено","количествена","стойностна"
        };
        public KSSExportHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
