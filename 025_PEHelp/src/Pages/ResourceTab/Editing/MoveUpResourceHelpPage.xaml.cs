/*
 * Help page for the command that moves the selected resource up within an analysis, served through
 * ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class MoveUpResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A single Environment.NewLine splits the first sentence across two lines. Doubled
                // ones then separate the selection note and the bullet list of the four resource
                // kinds.
                return
                    "Командата служи за преместване на ресурс в анализа нагоре. Това се прави с цел" + System.Environment.NewLine +
                    "подреждане на анализа." + System.Environment.NewLine + System.Environment.NewLine +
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
        /// <summary>
        /// Shares every keyword with the move-down page except горе here versus долу there, and
        /// also carries the add-related words.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "преместване", "премести","подреждане","подреди", "горе","добавяне", "добави", "add" };
        public MoveUpResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
