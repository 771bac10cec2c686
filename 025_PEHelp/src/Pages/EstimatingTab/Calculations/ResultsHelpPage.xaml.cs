/*
 * Supplies the searchable text for the help page of the command that shows the estimate's final
 * results. The description covers direct and additional costs, cost breakdowns, profit, man-hours,
 * man-days, branch count and row count. The page also supplies matching keywords and the Page
 * title.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class ResultsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return @"Тази команда позволява разглеждане на основната информация за обекта.

Със стартирането на командата се появява прозорец с крайните резултати на сметката.

В него са показани:
- Преки и допълнителни разходи
- Разбивки по труд, материали, механизация и други
- Печалба
- Човеко - часове,
- Човеко дни
- Брой клонове
- Брой редове"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Abbreviations appear both with and without dots ('чч', 'ч.ч.', 'чд', 'ч.д.') alongside
        /// the spelled-out forms, so each written variant is present as its own entry.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "сметка",
                    "изчисления",
                    "резултати",
                    "общо",
                    "суми",
                    "преки",
                    "допълнителни",
                    "разходи",
                    "печалба",
                    "чч",
                    "ч.ч.",
                    "човеко часове",
                    "чд",
                    "ч.д.",
                    "човеко дни",

                };

        public ResultsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
