/*
 * Provides the help entry for the analysis side panel of the main screen, which shows a position's
 * analysis while the estimate is being worked on, together with four search keywords.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.MainScreen
{
    /// <summary>
    /// Interaction logic for AnalysisPanelHelpPage.xaml
    /// </summary>
    public partial class AnalysisPanelHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Four paragraphs separated by double line breaks, and the last one points to the
                // grouping command in the view tab.
                return "Помощният панел с анализа служи да се онагледи по време на работа със сметката съдържанието в позицията." + Environment.NewLine + Environment.NewLine +
                    "Помощният панел с анализа може да се отваря или затваря в заисимост от нуждите." + Environment.NewLine + Environment.NewLine +
                    "Той съдържа заглавна част (антетка) и работна част." + Environment.NewLine + Environment.NewLine +
                    "Може да се променя изгледа на анализа с командата групиране от раздела изглед.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "панел", "помощен", "анализ", "редактиране" };
        public AnalysisPanelHelpPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns Page.Title through the interface, so search results use the page's own WPF
        /// title.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
