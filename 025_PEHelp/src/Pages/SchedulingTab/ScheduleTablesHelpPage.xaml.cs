/*
 * Supplies the help page on table column sets and settings. It provides a fixed summary and
 * keywords for ISearchable and loads its visible part from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ScheduleTablesHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Набори колони и настройки на таблицата.\n\n» Готови таблици: Въвеждане, Труд, График, Мрежов анализ\n» Състоянието на колоните се записва във файла\n» Датните колони правят мащабите реални";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// Each entry is one whole keyword; the list can be read through Hints but is held
        /// privately.
        /// </summary>
        private List<string> hints = new List<string>() { "таблица", "колони", "набор", "ниво", "състояние" };

        public ScheduleTablesHelpPage()
        {
            InitializeComponent();
        }
    }
}
