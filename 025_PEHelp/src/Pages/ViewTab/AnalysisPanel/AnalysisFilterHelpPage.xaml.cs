/*
 * Help page for the button that toggles column filters in the analysis panel, exposing a Bulgarian
 * summary, keywords and title to search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel {
    public partial class AnalysisFilterHelpPage : Page, ISearchable {
        public string ShortDescription => "С този бутон се включват и изключват филтрите на колоните в панела с анализа." +
                                          "\r\n\r\nВ десния край на колоните се появява знак за филтър за всички колони." +
                                          "\r\n\r\nФункцията е стандартна и може да филтрира информацията по определен признак.";

        public List<string> Hints => hints;
        /// <summary>
        /// These are the analysis panel group keywords without the grouping terms, mirroring the
        /// grouping page, which drops the filter terms.
        /// </summary>
        private List<string> hints = new List<string> { "панел", "помощен", "анализ", "анализи", "показване", 
                                                        "покажи", "скриване", "скрий", "филтър", "филтиране" };

        string ISearchable.Title { get { return this.Title; } }

        public AnalysisFilterHelpPage() {
            InitializeComponent();
        }
    }
}
