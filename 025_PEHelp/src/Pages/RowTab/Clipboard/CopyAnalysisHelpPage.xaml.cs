/*
 * Gives the help search a description, keywords and a title for the command that copies only the
 * analysis of a marked position.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopyAnalysisHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Describes the marking cues, a tick at the row's left edge and a colour change,
                // before stating that only the analysis is copied.
                return "Командата се изпълнява след като сте маркирали позицията, чиито анализ ще копирате.\r\n\r\nВ най-лявата част на позицията се появява отметка, което е индикация, че сте избрали исканата позиция. Друга индикация е промяната на цвета на позицията.\r\n\r\nСлед маркирането се пристъпва към изпълнение на командата. При изпълнението на командата се копира само анализа от позицията.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// This is the copy-all page's list plus "маркиран" and "маркирани", matching a description
        /// that requires marking first.
        /// </summary>
        private List<string> hints = new List<string>() { "копиране", "анализ", "анализи", "excel", "copy", "маркиран", "маркирани" };
        #endregion 


        #region Constructors
        public CopyAnalysisHelpPage()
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
