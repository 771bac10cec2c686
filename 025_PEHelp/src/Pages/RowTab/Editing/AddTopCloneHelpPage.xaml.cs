/*
 * Gives the help search a one-sentence description, keywords and a title for the command that
 * creates a branch outside the existing branches.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class AddTopCloneHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата служи за създаване на нов клон в сметката извън създадените клонове.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "добавяне", "клон", "отгоре", "клонове", "структура"};
        #endregion 


        #region Constructors
        public AddTopCloneHelpPage()
        {
            InitializeComponent();
        }
        #endregion

        #region HInterface Implementation
        
        /// <summary>
        /// A caller holding the page as a Page reads Page.Title directly, while one holding it as
        /// ISearchable goes through this getter; both get the same value.
        /// </summary>
        string ISearchable.Title
        {
            get { return this.Title; }
        }
		#endregion
    }
}
