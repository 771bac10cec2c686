/*
 * Supplies the help page for the event network view with its critical path. It offers a constant
 * summary and keywords through ISearchable and loads its layout from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class NetworkViewHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Мрежов график по събития с критичен път.\n\n» Събития с ранно/късно време и резерв\n» Пан с влачене, Ctrl+колелце за мащаб\n» Мини-карта за навигация в големи мрежи";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "мрежов", "събития", "критичен", "резерв", "мини-карта" };

        public NetworkViewHelpPage()
        {
            // This call must stay first in the constructor, because the XAML-defined elements
            // exist only after it runs.
            InitializeComponent();
        }
    }
}
