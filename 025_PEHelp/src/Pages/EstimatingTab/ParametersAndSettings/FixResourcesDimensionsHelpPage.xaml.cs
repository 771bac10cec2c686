/*
 * Provides the help page for making the units of every resource uniform. Its summary text matches
 * the row page apart from the object of the first sentence, and the search reads it together with
 * the keywords and page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class FixResourcesDimensionsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "С тази команда ще можете да уеднаквите дименсиите на всички ресурси в сметката.\r\n\r\n" +

                    "Начина на уеднаквяване се определя от избранта дефиниция за дименсии.\r\n\r\n" +

                    "Това става с командата 'Дефиниране на дименсии'.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// The two resource keywords distinguish this page from the row-unifying one, which shares
        /// the other five.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "дименсия",
            "дименсии",
            "фиксиране",
            "уеднаквяване",
            "всички",
            "ресурс",
            "ресурси"
        };
        public FixResourcesDimensionsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
