/*
 * Supplies the help page for the daily workforce profile. ISearchable gets its summary and
 * keywords, and the paired XAML renders the page.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class WorkforceViewHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The formulas and the 0,60 threshold are plain text with a decimal comma; nothing here
        /// computes them.
        /// </summary>
        public string ShortDescription => "Профил на броя работници по дни.\n\n» Средна линия Рср и връх Рмакс\n» Оцветяване: под средното / над средното\n» Коефициенти К1 = Рср/Рмакс и К2 = Тнад/Т (препоръчително ≥ 0,60)";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "работна", "ръка", "работници", "равномерност", "натоварване" };

        public WorkforceViewHelpPage()
        {
            InitializeComponent();
        }
    }
}
