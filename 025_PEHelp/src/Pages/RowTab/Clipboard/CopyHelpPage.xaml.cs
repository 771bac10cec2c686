/*
 * Gives the help search a description, keywords and a title for the command that copies a marked
 * row together with its analysis.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class CopyHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Follows the same three-paragraph layout as the analysis-copy page, but says the
                // row and its contents are copied, not the analysis alone.
                return "Командата се изпълнява след като сте маркирали реда, който ще копирате.\r\n\r\nВ най-лявата част на реда се появява отметка, което е индикация, че сте избрали този ред. Друга индикация е промяната на цвета на реда.\r\n\r\nСлед маркирането се пристъпва към изпълнение на командата. При изпълнението на командата се копира не само реда, но и съдържанието вътре(анализа).";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "копиране", "ред", "редове", "клон", "copy", "маркиран", "маркирани" };
        #endregion 


        #region Constructors
        public CopyHelpPage()
        {
            // Loads the compiled markup, which is where Title comes from, since no code here sets
            // it.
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
