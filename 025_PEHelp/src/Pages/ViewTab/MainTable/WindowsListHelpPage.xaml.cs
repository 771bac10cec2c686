/*
 * Help page for the drop-down list of open program windows, exposing a Bulgarian summary, keywords
 * and title to search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.MainTable {

    public partial class WindowsListHelpPage : Page, ISearchable {
        /// <summary>
        /// Three paragraphs joined with \r\n\r\n: the list itself, bringing a chosen window
        /// forward, and the close-all command that keeps the main window open.
        /// </summary>
        public string ShortDescription => "Тази команда представлява падащо меню, което показва всички отворени прозорци от програмата." +
                                            "\r\n\r\nСъответно когато някой от тези прозорци бъде избран той автоматично минава на преден план." +
                                            "\r\n\r\nС командата Затвори всички можете да изключите всички прозорци от програмта без основният.";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "изглед", "прозорец", "прозорци", "показване", "покажи", "скриване", "скрий" };

        string ISearchable.Title { get { return this.Title; } }

        public WindowsListHelpPage() {
            InitializeComponent();
        }
    }
}
