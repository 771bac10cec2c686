/*
 * Help page for the button that shows or hides the end results panel. It exposes a Bulgarian
 * summary, keywords and title to search through ISearchable, and the constructor only loads the
 * XAML markup.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel {
    public partial class EndResultPanelHelpPage : Page, ISearchable {
        /// <summary>
        /// Four paragraphs: the panel's purpose, the cost figures it shows, their split into total,
        /// labour, materials, machinery and other, and what happens when the panel is resized.
        /// </summary>
        public string ShortDescription => "С този бутон се показва или скрива панелът 'Крайни резултати'." +
                                          "\r\n\r\nФункцията на този помощен панел е да визуализира преките разходи, " +
                                          "допълнителните разходи, сумарните стойности и печалбата." +
                                          "\r\n\r\nВсяка една от тези стойности е разделена на общо, труд, материали, механизация и други. " +
                                          "Така сформиранта таблица се съдържа в панела." +
                                          "\r\n\r\nКогато се разширява или намалява се скирват стойностите в даденият панел.";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "панел", "помощен", "анализ", "анализи", "показване", "покажи", 
                                                        "скриване", "скрий", "преки", "допълнителни", "разходи", "печалба", "общо" };

        string ISearchable.Title { get { return this.Title; } }

        public EndResultPanelHelpPage() {
            InitializeComponent();
        }
    }
}
