/*
 * Help page for the materials summary report command, exposing a two-paragraph description and a
 * keyword list through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Reports
{
    public partial class ReportMaterialsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Two sentences joined by a doubled Environment.NewLine, leaving one blank line
                // between the command's purpose and the note that edits made in the panel carry
                // into every analysis that uses the resource.
                return     
                    "Командата стартира панел с обобщена информация за наличните ресурси материали в сметката." + System.Environment.NewLine + System.Environment.NewLine + 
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
        private List<string> hints = new List<string> { "справка", "справки", "заместване", "замести", "replace", "ресурс", "ресурси", "материал", "материали" };
        public ReportMaterialsHelpPage()
        {
            InitializeComponent();
        }
    }
}
