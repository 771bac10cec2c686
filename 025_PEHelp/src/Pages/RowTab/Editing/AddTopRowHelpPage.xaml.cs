/*
 * Gives the help search a description, keywords and a title for the command that adds a row
 * outside every branch. Unlike its sibling pages, it fixes the title in code.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class AddTopRowHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата служи за създаване на нов ред (позиция) в сметката. Смисълът на тази команда е редът да се позиционира извън клоновете в сметката.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "добавяне", "ред", "редове", "позиция", "структура", "отгоре"};
        #endregion 



        #region Constructors
        public AddTopRowHelpPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so any Title the markup set is replaced, and
            // ISearchable.Title returns this text unless Title is changed later.
            Title = "Добавяне на ред отгоре";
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
