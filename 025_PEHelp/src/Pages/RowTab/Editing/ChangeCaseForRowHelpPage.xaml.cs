/*
 * Gives the help search a fixed Bulgarian description, keywords and a title for the command that
 * cycles the letter case of a selected row's description.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class ChangeCaseForRowHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командата служи за промяна на размера на буквите на описанието на избраният ред.\r\n\r\nТя има три опции:\r\n- всички букви главни\r\n- само първата главна\r\n- всички малки\r\n\r\nСмяната между различните състояния става след повторно натискане на командата.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// The field initializer builds this list once per page instance. Hints hands out this same
        /// list, so changes made through it stay for that page.
        /// </summary>
        private List<string> hints = new List<string>() { "описание", "текст", "всички", "малки", "големи", "букви", "буква", "ред", "позиция"};
        #endregion 


        #region Constructors
        public ChangeCaseForRowHelpPage()
        {
            InitializeComponent();
        }
        #endregion

        #region HInterface Implementation
        
        /// <summary>
        /// This explicit implementation is reached only through ISearchable. It reads Page.Title at
        /// call time.
        /// </summary>
        string ISearchable.Title
        {
            get { return this.Title; }
        }
		#endregion
    }
}
