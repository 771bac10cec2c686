/*
 * Supplies the help page on links that order activities in time. ISearchable gets a constant
 * summary and keywords from it, and its XAML gives the layout.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ScheduleLinksHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The link type codes fs, ss, ff and sf appear here only as display text; this page
        /// computes no scheduling.
        /// </summary>
        public string ShortDescription => "Връзките нареждат дейностите във времето.\n\n» Верига — последователно свързване с един бутон\n» Изчисти — премахва всички връзки\n» Типове fs/ss/ff/sf със закъснение, като в Microsoft Project";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "връзки", "верига", "предшественици", "критичен", "път" };

        public ScheduleLinksHelpPage()
        {
            InitializeComponent();
        }
    }
}
