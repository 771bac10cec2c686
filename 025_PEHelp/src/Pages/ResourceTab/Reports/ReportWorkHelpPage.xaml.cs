/*
 * Help page for the labour summary report command, offering its description and keywords through
 * ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Reports
{
    public partial class ReportWorkHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A single blank line, from the doubled Environment.NewLine, separates the
                // statement of what the panel shows from the note about live editing.
                return
                    "Командата стартира панел с обобщена информация за наличните ресурси труд в сметката." + System.Environment.NewLine + System.Environment.NewLine + 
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
        /// Adds the two labour words after the five report and resource terms shared with the other
        /// report pages.
        /// </summary>
        private List<string> hints = new List<string> { "справка", "справки", "заместване", "замести", "replace", "ресурс","ресурси", "труд", "работник" };
        public ReportWorkHelpPage()
        {
            InitializeComponent();
        }
    }
}
