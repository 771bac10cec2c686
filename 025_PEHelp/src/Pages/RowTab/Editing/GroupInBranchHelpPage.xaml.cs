/*
 * Gives the help search a description, keywords and a title for the extended structure commands:
 * grouping marked rows into a new branch, plus flat and empty rows.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class GroupInBranchHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Breaks lines with \n alone, where the other pages use \r\n. The » marks begin
                // each list item.
                return "Разширени команди за структурата:\n\n» Групирай в клон — маркираните редове в нов клон\n» Плосък ред и празен ред";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "групиране", "клон", "плосък", "празен" };
        #endregion 


        #region Constructors
        public GroupInBranchHelpPage()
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
