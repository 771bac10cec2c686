/*
 * Help page for the command that adds a new resource of the 'other' kind, giving a description and
 * keywords through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class AddOtherResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Two sentences separated by a blank line: what the command creates, and that the
                // resource appears when the button is clicked.
                return
                    "Командата служи за създаване на нов ресурс 'Други' в анализа." + System.Environment.NewLine + System.Environment.NewLine +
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
        private List<string> hints = new List<string> { "ресурс", "ресурси", "други", "добавяне", "добави", "add" };
        public AddOtherResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
