/*
 * Help page for the command that sorts the resources of the selected analysis, exposing a
 * one-sentence description and keywords through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class SortResourcesHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
                     "Командата служи за сортиране на ресурсите в избраният анализ.";
            }
        }
        public List<string> Hints
        {
            get
            {
                // Hands back the same list instance on every call, so callers share this page's
                // keyword list rather than getting a copy.
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "сортиране", "сортирай","подреждане","подреди" };
        public SortResourcesHelpPage()
        {
            InitializeComponent();
        }
    }
}
