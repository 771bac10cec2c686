/*
 * Supplies the entry help page for the scheduling module. It exposes a summary listing the views
 * and a keyword list through ISearchable, and builds its body from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ScheduleOverviewHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Подпрограмата „График“ строи календарни графици направо от сметката.\n\n» Линеен график (гант) с таблица\n» Мрежов график по събития\n» Диаграми: работна ръка, механизация, материали\n» Печат и PDF за всеки изглед";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "график", "гант", "календарен", "планиране", "подпрограма" };

        public ScheduleOverviewHelpPage()
        {
            // The generated InitializeComponent loads the markup defined in the page's .xaml
            // counterpart.
            InitializeComponent();
        }
    }
}
