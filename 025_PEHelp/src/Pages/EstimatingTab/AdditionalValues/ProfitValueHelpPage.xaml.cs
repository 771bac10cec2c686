/*
 * Supplies the searchable text for the help page of the Profit panel, whose percentage is added on
 * top of the sum of direct and additional costs.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.AdditionalValues
{
    public partial class ProfitValueHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            // A verbatim literal; the first paragraph line ends with trailing spaces, which become
            // part of the returned text.
            get { return @"Панелът 'Печалба' служи за въвеждане на процент за начисление (печалба) в сметката.

Това става с въвеждане на процент, който се начислява върху сбора от преките и допълнителни разходи.  

Въвеждането или промяната на процента става със скролиране или директно с маркиране и промяна на процента.

В изчислителния модел на програмата този процент се начислява автоматично върху сбора от преките и допълнителни разходи."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// The keywords include the four direct-cost categories (labour, materials, mechanization,
        /// other) as well as profit and surcharges.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "труд",
                    "материали",
                    "механизация",
                    "други",
                    "печалба",
                    "начисления"
               };

        public ProfitValueHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
