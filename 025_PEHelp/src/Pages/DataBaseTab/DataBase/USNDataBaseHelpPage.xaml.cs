/*
 * Supplies the searchable text for the help page of the button that opens the УСН cost-norm
 * library, described as the full version that includes all issued norms by speciality.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.DataBase
{
    public partial class USNDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С този бутон се стартира библиотеката от разходни норми 'УСН' (Уедрени сметни норми).\r\n\r\nТя е  разработена с програмата PE Base и представлява пълната версия, включваща всички издадени норми по специалности."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keywords include the words of the expanded name as well as the abbreviation 'УСН', so
        /// each of these has its own entry for a query to match.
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
                    "УСН",
                    "Уедрени",
                    "усреднени",
                    "сметни"
               };

        public USNDataBaseHelpPage()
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
