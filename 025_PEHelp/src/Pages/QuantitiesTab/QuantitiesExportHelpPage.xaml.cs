/*
 * Help page on exporting drawings and quantities. It gives search a fixed summary and a keyword
 * list via PECore.ISearchable and loads its markup on construction.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.QuantitiesTab
{
    /// <summary>
    /// Interaction logic for QuantitiesExportHelpPage.xaml
    /// </summary>
    public partial class QuantitiesExportHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // One bullet per export format, each after "Експорт →", joined by "\r\n".
                return "Чертежите с маркировките и количествата във файл.\r\n\r\n" +
 
                       "» Експорт → PDF: страниците с маркировките и етикетите\r\n" +
                       "» Експорт → Excel: листове „Маркировки“ и „Общо“\r\n" +
                       "» Експорт → CSV: таблицата като текст с разделители";
            } 
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "pdf" also appears in QuantitiesOverviewHelpPage and "excel" in ScriptsActionsHelpPage.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "експорт", "pdf", "excel", "xlsx", "csv"
        };

        /// <summary>
        /// Builds the page from its markup.
        /// </summary>
        public QuantitiesExportHelpPage()
        {
            InitializeComponent();
        }
    }
}
