/*
 * Help page for the button that shows or hides the time results panel, exposing a Bulgarian
 * summary, keywords and title to search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel {
    public partial class TimeResultHelpPage : Page, ISearchable {
        public string ShortDescription => "С този бутон се показва или скрива панелът 'Резултати за време'." +
                                          "\r\n\r\nФункцията на този помощен панел е да визуализира Нвр, НИ, човеко часове и човеко дни." +
                                          "\r\n\r\nПанелъ визиуализира стойностите, както за ред, така и за клон.";

        public List<string> Hints => hints;
        /// <summary>
        /// Starts with the eight shared analysis panel keywords and adds lowercase time terms; here
        /// нвр is lowercase, while the table pages use Нвр.
        /// </summary>
        private List<string> hints = new List<string> { "панел", "помощен", "анализ", "анализи", "показване", "покажи", 
                                                        "скриване", "скрий", "нвр", "ни", "човеко", "часове",
                                                        "дни", "време" };

        string ISearchable.Title { get { return this.Title; } }

        public TimeResultHelpPage() {
            InitializeComponent();
        }
    }
}
