/*
 * Help page on the status bar's three live values for acting, exposed to search through
 * ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingStatusBarHelpPage : Page, ISearchable {
        /// <summary>
        /// Each » item names one value, and the items are separated by \n line breaks after a blank
        /// line.
        /// </summary>
        public string ShortDescription => "Три стойности на живо:\n\n» Стойност на акта\n» Изпълнено до момента (с натрупване)\n» Остатък по договора";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "статус", "стойност", "остатък" };

        string ISearchable.Title { get { return this.Title; } }

        public ActingStatusBarHelpPage() {
            InitializeComponent();
        }
    }
}
