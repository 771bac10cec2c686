/*
 * Supplies the searchable text for the help page of the 'ТНС' button, which opens the library of
 * labour norms in construction covering all specialities.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.DataBase
{
    public partial class TNSDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С бутона 'ТНС' се стартира библиотеката ТНС (Трудови норми в строителството).\r\n\r\nТя е разработена с програмата PE Base и представлява пълната електронна версия на издадените разходни норми за труд в ТНС по всички специалности."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keywords include both 'строителство' and its definite form 'строителството', each as a
        /// separate entry.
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
                    "ТНС",
                    "трудови",
                    "норми",
                    "строителство",
                    "строителството"
               };

        public TNSDataBaseHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit implementation mapping the interface Title onto the inherited Page.Title, so
        /// the interface reports the same title the page carries.
        /// </summary>
        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
