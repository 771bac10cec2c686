/*
 * Supplies the help page for print preview of the active schedule view. Its summary and keywords
 * serve ISearchable, and the matching XAML holds the content.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class SchedulePrintHelpPage : Page, ISearchable
    {
        /// <summary>
        /// Bullets use an en dash for the range A4–A0 and keep the percentage scaling wording as
        /// shown.
        /// </summary>
        public string ShortDescription => "Преглед за печат на активния изглед на графика.\n\n» Формати A4–A0, скалиране % като в Excel\n» Таблица с процент ширина + работна ръка под ганта\n» Векторен печат и PDF на високо DPI";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "печат", "pdf", "преглед", "формат", "скалиране" };

        public SchedulePrintHelpPage()
        {
            InitializeComponent();
        }
    }
}
