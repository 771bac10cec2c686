/*
 * Gives the help search a description, keywords and a title for the command that pastes only a
 * copied analysis from the clipboard into a position.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class PasteAnalysisHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Covers two cases: an empty position takes the analysis directly, while one that
                // already has an analysis brings up a warning and a panel offering three ways to
                // paste.
                return "Командата 'Вмъкни анализ' позволява вмъкване от клипборда само на анализ на копирана от вас позиция. \r\n\r\nС командата се вмъква анализ в празна позиция.\r\n\r\nАко позицията, където искате да вмъкнете анализа има съществуващ такъв, програмата ви предупреждава и дава три възможности за вмъкване, като се отваря панел с възможност за три различни опции за вмъкване на анализа.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "вмъкване", "анализ", "paste", "маркиран", "маркирани" };
        #endregion 


        #region Constructors
        public PasteAnalysisHelpPage()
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
