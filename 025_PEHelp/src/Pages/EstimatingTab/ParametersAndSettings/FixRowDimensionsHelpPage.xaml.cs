/*
 * Provides the help page for making the units of every row in the estimate uniform. It returns a
 * summary that points to the definition command, a keyword list and the page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class FixRowDimensionsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "С тази команда ще можете да уеднаквите дименсиите на всички редове в сметката.\r\n\r\n" +

                    "Начина на уеднаквяване се определя от избранта дефиниция за дименсии.\r\n\r\n" +

                    "Това става с командата 'Дефиниране на дименсии'.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Keywords mirror those of the resource-unifying page, except that row terms and "сметка"
        /// replace the resource terms.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "дименсия",
            "дименсии",
            "фиксиране",
            "уеднаквяване",
            "всички",
            "ред",
            "редове",
            "сметка"
        };
        public FixRowDimensionsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
