/*
 * Supplies the searchable text for the help page of the button that opens the АСН cost-norm
 * library, one of the databases of the database group.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.DataBase
{
    public partial class ASNDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С този бутон се стартира библиотеката от разходни норми 'АСН'.\r\n\r\nТя е разработена с програмата PE Base и представлява база данни от разходни норми."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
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
                    "АСН"
               };

        public ASNDataBaseHelpPage()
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
