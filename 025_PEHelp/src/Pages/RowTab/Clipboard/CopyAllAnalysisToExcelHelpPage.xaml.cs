/*
 * Gives the help search a description, keywords and a title for the command that copies every
 * analysis for pasting into a new Excel file, with no rows to mark first.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopyAllAnalysisToExcelHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата се изпълнява автоматично и не е нужно да се маркират редове.\r\n\r\nСледващата стъпка е да отидете в Excel и да отворите нов файл. Там изпълнявате командата „Paste”.\r\n\r\nСлед изпълнението на командата се копират всички анализи.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Mixes Bulgarian terms with the English "excel" and "copy", all in lowercase, so words
        /// from both languages are among the keywords.
        /// </summary>
        private List<string> hints = new List<string>() { "копиране", "анализ", "анализи", "excel", "copy" };
        #endregion 



        #region Constructors
        public CopyAllAnalysisToExcelHelpPage()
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
