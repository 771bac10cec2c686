/*
 * Supplies the search with the help page for sorting the resources inside every analysis of the
 * estimate: a one-sentence summary, keywords and the page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class SortAllAnalysisHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Тази команда служи за сортиране на ресурсите в анализите на цялата сметка.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Keywords include the noun and imperative forms of the sorting and ordering verbs.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "ресурс","ресурси","подреждане","подреди","сортиране","сортирай"
        };
        public SortAllAnalysisHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
