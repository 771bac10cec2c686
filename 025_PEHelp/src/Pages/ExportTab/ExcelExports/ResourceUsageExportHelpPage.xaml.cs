/*
 * Registers the resource-usage export help page with the search. ShortDescription returns fixed
 * text in which each "\r\n" pair gives a line break, and a doubled pair leaves a blank line
 * between paragraphs. Hints and the title feed keyword and title matching.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    public partial class ResourceUsageExportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Тази служи за експорт на шаблон, който показва всички позиции заедно с ресурсите в тях."
                    + "\r\n\r\n" +
                    "Тези данни са много полезни, когато се прави график за разпределение на:" +
                    "\r\n- работната ръка" +
                    "\r\n- материалите" +
                    "\r\n- механизацията";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// The three export keywords are shared with the other export pages, so each of them is
        /// stored on this page too.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "експорт","експортиране","excel",

            "разпределение","ресурс","ресурси","труд","материали","механизация"
        };
        public ResourceUsageExportHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
