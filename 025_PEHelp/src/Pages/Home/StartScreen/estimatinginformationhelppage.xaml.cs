/*
 * Provides a brief help entry for the estimate information section, with keywords for overheads,
 * profit, charges and hourly rate.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.StartScreen
{
    /// <summary>
    /// Interaction logic for EstimatingInformationHelpPage.xaml
    /// </summary>
    public partial class EstimatingInformationHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A single sentence with no line breaks, unlike the pages that have several
                // paragraphs.
                return "Този раздел съдържа информация за сметката.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "информация", "сметката","сметка", "допълнителни", "разходи", "печалба", "начисления","ставка","часова" };
        public EstimatingInformationHelpPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Forwards to Page.Title, so search results show the same title as the page itself.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
