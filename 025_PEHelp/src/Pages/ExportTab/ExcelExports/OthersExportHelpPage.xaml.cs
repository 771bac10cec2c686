/*
 * Provides the search with the help text for the 'Други' export command: a constant
 * multi-paragraph summary, a keyword list and the page's title through the explicit ISearchable
 * member.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    public partial class OthersExportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Командата 'Други' служи за експорт на набор от шаблони, които показват много полезна информация, като:" +
                    "\r\n\r\n- справки с единични цени" +
                    "\r\n- преки разходи" +
                    "\r\n- допълнителни разходи" +
                    "\r\n- пълен експорт";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Singular and plural forms ("единична"/"единични", "цена"/"цени") are listed as separate
        /// entries alongside the shared export keywords.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "експорт","експортиране","excel",


            "единични","единична","цени","цена","преки","допълнителни","разходи"
        };
        public OthersExportHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards to Page.Title at call time.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
