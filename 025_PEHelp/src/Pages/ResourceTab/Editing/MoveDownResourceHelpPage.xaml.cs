/*
 * Help page for the command that moves the selected resource down within an analysis, exposed
 * through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class MoveDownResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Unlike the move-up page, the opening two sentences stay on one line. They are
                // followed by a blank-line-separated selection note and a bullet list of the four
                // resource kinds.
                return
                    "Командата служи за преместване на ресурс в анализа надолу. Тя служи за подреждане на анализа." + System.Environment.NewLine + System.Environment.NewLine +
                     "Достатъчно е да сте маркирали ресурса, който трябва да бъде преместен." + System.Environment.NewLine + System.Environment.NewLine +
                     "Командата важи за всички видове ресурси:" + System.Environment.NewLine +
                     "- работници" + System.Environment.NewLine +
                     "- материали" + System.Environment.NewLine +
                     "- машини" + System.Environment.NewLine +
                     "- други";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "преместване", "премести", "подреждане", "подреди", "долу", "добавяне", "добави", "add" };
        public MoveDownResourceHelpPage()
        {
            // InitializeComponent is the loader generated from this page's XAML markup, so the
            // constructor must call it before the page's visual content exists.
            InitializeComponent();
        }
    }
}
