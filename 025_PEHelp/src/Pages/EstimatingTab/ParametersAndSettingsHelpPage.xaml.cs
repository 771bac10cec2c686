/*
 * Gives the search a group-level help page for the estimate parameter commands, with a short
 * summary and the page title through ISearchable.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab
{
    public partial class ParametersAndSettingsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "В тази група попадат комадите за параметри и настройка на сметката, като:" +
 
                    "\r\n- Обект"+
                    "\r\n- Ставка" +
                    "\r\n- Номерация";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// This list is exactly the union of the keywords on the object-info, hourly-rate and
        /// coefficient pages, so each keyword of those pages also appears here.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "сметка",

            "обект",

            "часова","ставка","стандартна",

            "име","иневеститор","изпълнител","тип",

            "изчисления","коефициенти","К","зануляване","почистване"
        };
        public ParametersAndSettingsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
