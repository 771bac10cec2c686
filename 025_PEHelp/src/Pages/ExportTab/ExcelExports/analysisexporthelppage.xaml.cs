/*
 * Supplies the help entry for the analysis export command, whose drop-down offers classic,
 * formula-based and short-format analysis exports, with keywords for export and analysis terms.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    /// <summary>
    /// Interaction logic for AnalysisExportHelpPage.xaml
    /// </summary>
    public partial class AnalysisExportHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The three options are list lines with single breaks, and a blank line then
                // separates the closing sentence about exporting every analysis in the chosen
                // template's format.
                return "Командата 'Анализи' отваря падащо меню, от което може да изберете три опции:" + Environment.NewLine +
                    "- Експорт на класически анализи" + Environment.NewLine +
                    "- Експорт на анализи с формули" + Environment.NewLine +
                    "- Експорт на анализи съкратен формат." + Environment.NewLine + Environment.NewLine +
                    "Чрез тази команда може да се извадят всички анализи в сметката във формата на шаблона, който сме избрали.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        /// <summary>
        /// A subset of the group export keywords, so analysis and price searches match this page as
        /// well as the two export group pages.
        /// </summary>
        List<string> hints = new List<string>() { "експорт", "експортиране", "excel", "анализ", "анализна", "анализни", "анализи", "цена", "цени" };
        public AnalysisExportHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
