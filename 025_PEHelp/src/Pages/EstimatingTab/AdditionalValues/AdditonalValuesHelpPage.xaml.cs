/*
 * Supplies the searchable text for the help page of the Additional costs panel. There, percentages
 * are charged on the price of direct costs: labour, materials, mechanization and other.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.AdditionalValues
{
    public partial class AdditonalValuesHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return @"Панелът 'Допълнителни разходи' служи за въвеждане на начисленията за допълни разходи в сметката.

Това става с въвеждане на процент, който се начислява върху цената на преките разходи.

Преките разходи в една сметка са:
- Труд
- Материали
- Механизация
- Други. 

С въвеждането или промяната на тези проценти, автоматично се променят изчисленията в сметката."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keywords for title-and-hint search, returned to callers as this same list rather than a
        /// copy.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "труд",
                    "материали",
                    "механизация",
                    "други",
                    "преки",
                    "допълнителни",
                    "разходи",
                    "начисления"
               };

        public AdditonalValuesHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit implementation mapping the interface Title onto the inherited Page.Title.
        /// </summary>
        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
