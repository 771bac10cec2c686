/*
 * Gives the help search a description, keywords and a title for the command that cuts a row or
 * branch to the clipboard so it can be pasted elsewhere.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CutHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Three paragraphs: cutting removes like deleting but keeps the data in the
                // clipboard, Paste restores it at a chosen place, and together the two move a row
                // or branch.
                return "Командата 'Изрежи ред или клон' позволява изрязване на избран ред или клон от сметката. \r\n\r\nИзрязването има подобна функция, както изтриването, но запазва информацията в клипборда. След това с командата 'Вмъкни', може да възстановите информацията на избрано от вас място.\r\n\r\nТака тази команда позволява преместване на един ред или клон на различно място в сметката.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "изрязване", "cut", "изрежи", "ред", "клон", "маркиран" };
        #endregion 


        #region Constructors
        public CutHelpPage()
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
