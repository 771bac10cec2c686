/*
 * Exposes the help page for the additional-costs and profit panels to the search, with a one-line
 * summary, keywords and the page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab
{
    public partial class RatesValuesHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "В тази група попадат панела с 'Допълнителни разходи' и панела с 'Печалба'";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Keywords cover the four resource categories and the cost and profit terms; "преки" and
        /// "допълнителни" also appear on the 'Други' export page.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "труд","материали","механизация","други",

            "преки","допълнителни",
            
            "разходи","печалба","начисления"
        };
        public RatesValuesHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
