/*
 * Supplies the help page for a schedule kept without an estimate. Its summary and keywords serve
 * ISearchable, and its body is defined in XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class StandaloneScheduleHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The arrows inside the bullets are menu paths shown to the user as written; nothing here
        /// opens those menus.
        /// </summary>
        public string ShortDescription => "График без сметка и без анализи (.pegantt).\n\n» Файл → Нов → График\n» Файл → Нов → „От Excel“ в реда „График“\n» Ръчни Нвр, норма на механизацията и единична цена";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "самостоятелен", "pegantt", "нов график", "импорт", "без сметка" };

        public StandaloneScheduleHelpPage()
        {
            InitializeComponent();
        }
    }
}
