/*
 * Help page for the command that adds a new labour resource to an analysis, providing a
 * description and keywords through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class AddWorkResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Uses the same two-paragraph layout as the material and other add pages, with a
                // blank line between the purpose and the button note.
                return
                    "Командата служи за създаване на нов ресурс 'работник' в анализа." + System.Environment.NewLine + System.Environment.NewLine +
                    "С кликването на бутона се появява новия ресурс.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "добавяне", "добави", "add" };
        public AddWorkResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
