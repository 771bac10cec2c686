/*
 * Offers the help page for the labour hourly rate to the search, through a three-paragraph
 * summary, keywords and the Page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class StandardRateHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The text states the unit as leva per hour and says the rate may apply to one
                // item or to the whole estimate.
                return "Тази команда се отнася за задаване или промяна на часовата ставка за труда на работниците." +
                    "\r\n\r\n" +
                    "Измерва се в дименсия лева/час, тоест колко лева получава един работник за един час.\r\n\r\n" +
                    "Часовата ставка може да се задава за отделна позиция или да се зададе за цялата сметка.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// "обект" links this page to the object-info keywords.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "часова","ставка","стандартна",

            "обект"
        };
        public StandardRateHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
