/*
 * Supplies the searchable text for the help page of the resource database group, which opens
 * databases of labour, materials and mechanization resources, along with keywords and the Page
 * title.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab
{
    public partial class ResourcesDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "В тази група попадат команди за отваряне на база данни с ресурси:\r\n- Труд\r\n- Материали\r\n- Механизация"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keywords come in singular and plural forms (работник/работници, материал/материали,
        /// машина/машини), so each form is its own entry.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "база",
                    "бази",
                    "данни",
                    "ресурси",
                    "труд",
                    "работници",
                    "работник",
                    "материал",
                    "материали",
                    "машина",
                    "машини",
                    "механизация"
               };

        public ResourcesDataBaseHelpPage()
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
