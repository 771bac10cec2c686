/*
 * Gives the help search a description, keywords and a title for the command that creates a branch,
 * or a sub-branch when insertion into the new branch is chosen.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class AddCloneHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата служи за създаване на нов клон в сметката или подклон, ако сме избрали вмъкването да бъде в новия клон.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// The only difference from the top-level branch page's list is that this one has no
        /// "отгоре".
        /// </summary>
        private List<string> hints = new List<string>() { "добавяне", "клон", "клонове", "структура" };
        #endregion 


        #region Constructors
        public AddCloneHelpPage()
        {
            InitializeComponent();
        }
        #endregion

        #region HInterface Implementation
        
        string ISearchable.Title
        {
            get { return this.Title; }
        }
		#endregion
    }
}
