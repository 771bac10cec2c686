/*
 * Gives the help search a description, keywords and a title for the command that copies marked
 * rows for pasting into a new Excel file. Copying a branch also brings along its position-name
 * rows.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopySelectedRowsToExcelHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата се изпълнява след като сте маркирали реда, който ще копирате.\r\n\r\nВ най-лявата част на реда се появява отметка, което е индикация, че сте избрали исканания ред. Друга индикация е промяната на цвета на реда.\r\n\r\nСлед маркирането се пристъпва към изпълнение на командата. Следващата стъпка е да отидете в Excel и да отворите нов файл. Там изпълнявате командата „Paste”.\r\n\r\nАко копирате клон, ще се копират и редове с наименование на позициите.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// This is the plain copy page's list plus "клонове" and "excel", covering row, branch,
        /// marking and Excel terms.
        /// </summary>
        private List<string> hints = new List<string>() { "копиране", "ред", "редове", "клон", "клонове", "copy", "маркиран", "маркирани", "excel" };
        #endregion 


        #region Constructors
        public CopySelectedRowsToExcelHelpPage()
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
