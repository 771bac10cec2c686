/*
 * Group help page for the analysis panel commands (panel, filter and grouping). It provides a
 * Bulgarian summary, keyword list and title to search through ISearchable, and the constructor
 * only loads the XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab {

    public partial class AnalysisPanelHelpPage : Page, ISearchable {
        public string ShortDescription => "В тази група попадат функциите за:\r\n" +
                                            "- Панел с анализи\r\n- Филтър анализ\r\n- Групиране в анализа\r\n\r\n" +
                                            "Тези команди служат за отваряне, филтриране и промяна на изгледа в помощния панела 'Анализ'.";

        public List<string> Hints => hints;
        /// <summary>
        /// The keywords include both noun and verb forms, such as показване and покажи, and they
        /// overlap those of the analysis panel sub-pages.
        /// </summary>
        private List<string> hints = new List<string> { "панел", "помощен", "анализ", "анализи", "показване", "покажи", "скриване", "скрий",
                                                        "филтър", "филтиране", "групиране", "групирай" };

        string ISearchable.Title { get { return this.Title; } }

        public AnalysisPanelHelpPage() {
            InitializeComponent();
        }
    }
}
