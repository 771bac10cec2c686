/*
 * Gives the help search a description, keywords and a title for the command that copies the whole
 * estimate, with no marking, for pasting into a new Excel file.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopyTableToExcelHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата се изпълнява автоматично и не е нужно маркиране.\r\n\r\nСледващата стъпка е да отидете в Excel и да отворите нов файл. Там изпълнявате командата „Paste”.\r\n\r\nСлед изпълнението на командата се копира цялата сметка.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "таблица" and "цяла" appear on no other page here. The rest are copy and Excel terms
        /// shared with the other pages.
        /// </summary>
        private List<string> hints = new List<string>() { "копиране", "таблица", "цяла", "copy", "excel"};
        #endregion 


        #region Constructors
        public CopyTableToExcelHelpPage()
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
