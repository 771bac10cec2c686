/*
 * Help page for the summary report on resources of the 'other' kind, returned through ISearchable
 * as text plus keywords.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Reports
{
    public partial class ReportOthersHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Unlike the other report pages, this text inserts an example list of services,
                // transport costs and fees between the opening sentence and the shared closing
                // note. Doubled Environment.NewLine values separate each part with a blank line.
                return
                     "Командата стартира панел с обобщена информация за наличните ресурси 'Други' в сметката." + System.Environment.NewLine + System.Environment.NewLine +
                     "Такива могат да бъдат:" + System.Environment.NewLine + 
                     "- услуги" + System.Environment.NewLine + 
                     "- транспортни разходи" + System.Environment.NewLine + 
                     "- такси и др." + System.Environment.NewLine + System.Environment.NewLine + 
                     "Панелът е активен и от него могат да се коригират всички компоненти на ресурса и те да се отразят динамично във всеки един анализ, където се използва.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        /// <summary>
        /// Carries no word for a specific resource kind, only the report and resource terms shared
        /// with the other report pages.
        /// </summary>
        private List<string> hints = new List<string> { "справка", "справки", "заместване", "замести", "replace", "ресурс","ресурси" };
        public ReportOthersHelpPage()
        {
            InitializeComponent();
        }
    }
}
