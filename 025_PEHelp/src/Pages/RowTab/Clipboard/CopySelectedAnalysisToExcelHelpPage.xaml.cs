/*
 * Gives the help search a description, keywords and a title for the command that copies the
 * analysis of a marked position, or of every position under a marked branch, for pasting into
 * Excel.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopySelectedAnalysisToExcelHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Five paragraphs: the marking cues, running the command, pasting into a new Excel
                // file, and then what is copied for a position versus a branch.
                return "Командата се изпълнява след като сте маркирали позицията, чийто анализ ще копирате.\r\n\r\nВ най-лявата част на реда се появява отметка, което е индикация, че сте избрали исканата позиция. Друга индикация е промяната на цвета на позицията.\r\n\r\nСлед маркирането се пристъпва към изпълнение на командата.\r\n\r\nСледващата стъпка е да отидете в Excel и да отворите нов файл. Там изпълнявате командата „Paste”.\r\n\r\nСлед изпълнението на командата се копира само анализа за позицията, а ако сте маркирали клон ще се копират всички анализи на позициите, които се намират под него.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Holds the same words as the analysis-copy page's list, in a different order.
        /// </summary>
        private List<string> hints = new List<string>() { "копиране", "анализ", "анализи", "copy", "маркиран", "маркирани", "excel" };
        #endregion 


        #region Constructors
        public CopySelectedAnalysisToExcelHelpPage()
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
