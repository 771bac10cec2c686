/*
 * Help page on creating, deleting and switching between acts, exposed to search through
 * ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActsHelpPage : Page, ISearchable {
        public string ShortDescription => "Създаване и управление на актове.\n\n» Нов акт / Изтрий акт\n» Номер и дата на акта\n» Превключване между актовете";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "акт", "нов", "номер", "дата" };

        /// <summary>
        /// Forwards to Page.Title, so the interface and the page always report the same title.
        /// </summary>
        string ISearchable.Title { get { return this.Title; } }

        public ActsHelpPage() {
            InitializeComponent();
        }
    }
}
