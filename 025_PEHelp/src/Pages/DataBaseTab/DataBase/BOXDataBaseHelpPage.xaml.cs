/*
 * Supplies the searchable text for the help page of the button that opens the BOX library. The
 * library is a database of cost norms for current kinds of work, grouped by topic into its own
 * sections and subsections.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.DataBase
{
    public partial class BOXDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С този се стартира електронната библиотека BOX.\r\n\r\nТя е разработена с програмата PE Base и представлява база данни от разходни норми на актуални видове работи, групирани по теми.\r\n\r\nИзползвана е индивидуална структура с раздели и подраздели.\r\n\r\nБиблиотеката е създадена, за да покрие липсващи разходни норми за по-новите съвременни строителни технологии."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Carries 'бокс' and 'box' in lowercase, as well as the norm abbreviations 'Нвр' and 'РН'
        /// as they stand.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "база",
                    "данни",
                    "бази",
                    "данни",
                    "библиотека",
                    "разходни",
                    "норми",
                    "Нвр",
                    "РН",
                    "бокс",
                    "box"
               };

        public BOXDataBaseHelpPage()
        {
            // Loads the page's XAML markup.
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
