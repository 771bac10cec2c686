/*
 * Gives the help search a fixed description, keywords and a title for the command that adds a new
 * row, either on its own or inside a branch.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class AddRowHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата служи за  създаване на нов ред (позиция) в сметката. Новият ред с позиция може да се създаде, както отделно в сметката, така и да бъде включен в отделен клон.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "добавяне", "ред", "редове", "позиция", "структура"};
        #endregion 



        #region Constructors
        public AddRowHelpPage()
        {
            // Loads the page's compiled markup. The title the search reads comes from there, since
            // no code in this class sets it.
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
