/*
 * Supplies the help page on daily material consumption. ISearchable reads its fixed summary and
 * keywords, and the paired XAML builds the page.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class MaterialDiagramsHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Дневен разход на материалите по видове.\n\n» Норма × количество, разстлано по дните на дейността\n» Под/над средното ниво в цветовете на схемата\n» Обобщение на общите количества";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// The list is built once for each page instance, and Hints returns that instance every
        /// time.
        /// </summary>
        private List<string> hints = new List<string>() { "материали", "разход", "доставки", "диаграми" };

        public MaterialDiagramsHelpPage()
        {
            InitializeComponent();
        }
    }
}
