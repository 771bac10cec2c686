/*
 * Supplies the help page on quantities acted across all acts. It gives ISearchable a fixed summary
 * and keyword list, and loads its layout from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ActingProgressHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Актуваното по всички актове.\n\n» Количества и стойности по позиции\n» Клоновете — по финансовите суми\n» Сравнение с изпълнението";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// Hints returns this same list, not a copy, so any edit a caller makes stays for later
        /// reads.
        /// </summary>
        private List<string> hints = new List<string>() { "актуване", "актове", "прогрес", "актувано" };

        public ActingProgressHelpPage()
        {
            InitializeComponent();
        }
    }
}
