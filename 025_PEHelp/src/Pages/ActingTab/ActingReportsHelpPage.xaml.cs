/*
 * Help page on summary resource reports over acted quantities, exposing its summary, keywords and
 * title through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab {
    public partial class ActingReportsHelpPage : Page, ISearchable {
        public string ShortDescription => "Обобщени ресурсни справки върху актуваните количества.\n\n» Труд, Материали, Механизация, Услуги\n» Вложеното в изпълненото до момента";

        public List<string> Hints => hints;
        private List<string> hints = new List<string> { "справка", "актувани", "ресурси" };

        string ISearchable.Title { get { return this.Title; } }

        /// <summary>
        /// Calls InitializeComponent, which loads the page's XAML markup; the class has no other
        /// startup work.
        /// </summary>
        public ActingReportsHelpPage() {
            InitializeComponent();
        }
    }
}
