/*
 * Supplies the help page for the financial schedule by periods. It exposes a constant summary and
 * keywords through ISearchable, and its content comes from the matching XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class FinancialScheduleHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Стойност на изпълненото по периоди.\n\n» Без натрупване — стойност за всеки период\n» С натрупване — натрупана стойност и дял в %\n» Седмици, десетдневки, месеци, тримесечия или години";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "финансов", "стойност", "натрупване", "плащания", "S-крива" };

        public FinancialScheduleHelpPage()
        {
            // InitializeComponent is generated from the .xaml file and builds the page's controls;
            // without it the page shows nothing.
            InitializeComponent();
        }
    }
}
