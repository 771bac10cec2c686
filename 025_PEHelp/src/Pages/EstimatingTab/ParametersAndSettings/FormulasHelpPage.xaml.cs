/*
 * Supplies the searchable text for the formulas and hourly-rate help page: a fixed short
 * description, a fixed list of search keywords, and the title taken from the WPF Page itself.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class FormulasHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "Изчислителните формули и часовата ставка.\n\n» Задаване на ставка\n» Уеднаквяване спрямо зададена ставка"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Initialized before the constructor body runs, so Hints never yields null; the getter
        /// hands out this same list, not a copy.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "формули",
                    "ставка",
                    "час",
                };

        public FormulasHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
