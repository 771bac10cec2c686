/*
 * Gives the help search a fixed Bulgarian description, keywords and a title for the command that
 * deletes a row, or a whole branch with its rows.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Editing
{   
    public partial class RemoveHelpPage : Page,ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // The \r\n\r\n pairs split the text into three paragraphs: how to delete, what
                // deleting a branch removes, and Undo as the way back.
                return "Командата позволява изтриване от таблицата със сметката на ред или клон.\r\n\r\nИзтриването става, като се маркира реда и след това се стартира командата. При изтриване на клон ще бъдат изтрити и всички редове(позиции) в него.\r\n\r\nПри невнимателно използване на функцията може да се  използва командата Undo връщане с ход назад.";
            }
        }

        public List<string> Hints { get { return hints; } }
        private List<string> hints = new List<string>() { "изтриване", "премахване", "ред", "клон", "структура"};
        #endregion 


        #region Constructors
        public RemoveHelpPage()
        {
            InitializeComponent();
        }
        #endregion

        #region HInterface Implementation
        
        /// <summary>
        /// Reads Page.Title at call time, so the search shows whatever the markup or later code has
        /// set.
        /// </summary>
        string ISearchable.Title
        {
            get { return this.Title; }
        }
		#endregion
    }
}
