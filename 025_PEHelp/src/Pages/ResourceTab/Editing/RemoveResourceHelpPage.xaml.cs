/*
 * Help page for the command that deletes the selected resource from an analysis, exposed through
 * ISearchable as a description and keywords.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class RemoveResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Four blank-line-separated parts: the purpose, that selecting the resource is
                // enough, a bullet list of the four resource kinds the command applies to, and a
                // pointer to Undo for accidental presses.
                return
                     "Командата служи за изтриване на ресурс в анализа."  + System.Environment.NewLine + System.Environment.NewLine + 
                     "Достатъчно е да сте маркирали ресурса, който трябва да бъде изтрит." + System.Environment.NewLine + System.Environment.NewLine + 
                     "Командата важи за всички видове ресурси:" + System.Environment.NewLine + 
                     "- работници" + System.Environment.NewLine + 
                     "- материали" + System.Environment.NewLine + 
                     "- машини" + System.Environment.NewLine + 
                     "- други" + System.Environment.NewLine + System.Environment.NewLine + 
                     "При нежелателно натискане на бутона, може да използвате бутана Undo.";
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
        /// Includes the English words remove and delete next to their Bulgarian counterparts, after
        /// the seven shared resource terms.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "премахни", "премахване", "изтриване", "изтрий", "remove", "delete"};
        public RemoveResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
