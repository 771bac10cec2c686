/*
 * Help page for the command that adds a new material resource to an analysis, providing a
 * description and keywords through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class AddMaterialResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Two sentences, with a blank line between them from the doubled
                // Environment.NewLine.
                return
                    "Командата служи за създаване на нов ресурс 'материал' в анализа." + System.Environment.NewLine + System.Environment.NewLine +
                    "С кликването на бутона се появява новия ресурс в анализа.";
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
        /// Besides the generic resource words, this list holds only material and add terms.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "материал", "материали", "добавяне", "добави", "add" };
        public AddMaterialResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
