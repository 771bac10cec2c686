/*
 * Help page for calibrating a unit price. This is the inverse task: start from a fixed target
 * price and change consumption norms or prices until it is reached. The page is exposed to the
 * help search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for CalibrateHelpPage.xaml
    /// </summary>
    public partial class CalibrateHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return 
@"Калибрирането на единична цена помага в случаите, когато една калкулативна цена трябва да бъде завишена или занижена до фиксирана стойност.

В този случай имаме обратна задача (изхождайки от фиксираната цена) се стига до промени на разходни норми или цени.";
            }
        }
        /// <summary>
        /// These keywords are a subset of the generators section page's list.
        /// </summary>
        List<string> hints = new List<string>() { "анализ", "анализи", "изравни", "изравняване", "калибриай", "калибриране", "генератор", "генератори" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        /// <summary>
        /// Loads CalibrateHelpPage.xaml; the page has no visible content without it.
        /// </summary>
        public CalibrateHelpPage()
        {
            InitializeComponent();
        }
    }
}
