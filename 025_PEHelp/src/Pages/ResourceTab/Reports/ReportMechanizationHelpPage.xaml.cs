/*
 * Help page for the mechanization summary report command. It has the same shape as the other
 * report pages and differs only in its text and keywords.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Reports
{
    public partial class ReportMechanizationHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The second paragraph is the same sentence used in the other report pages; only
                // the first paragraph names the resource type, here quoted as 'Механизация'.
                return
                    "Командата стартира панел с обобщена информация за наличните ресурси тип 'Механизация' в сметката." + System.Environment.NewLine + System.Environment.NewLine + 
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
        private List<string> hints = new List<string> { "справка", "справки", "заместване", "замести", "replace", "ресурс","ресурси", "механизация"};
        public ReportMechanizationHelpPage()
        {
            InitializeComponent();
        }
    }
}
