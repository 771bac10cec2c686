/*
 * Describes the interim-payment export for the help search, returning a constant summary, a
 * keyword list and the page title through ISearchable.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    public partial class Akt19ExportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Тази команда дава на потребителите да представят наличната инфорция във формата на акт обр. 19."
                    +"\r\n\r\n"+
                    "В този шаблон може да се коригират количествата и да се получи междинен акт.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// The first three export keywords are shared with the other export pages; "19" is stored
        /// as text, not as a number.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "експорт","експортиране","excel",


            "акт","19","актуване"
        };
        public Akt19ExportHelpPage()
        {
            // Loads the page markup; it must run before the page is shown.
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
