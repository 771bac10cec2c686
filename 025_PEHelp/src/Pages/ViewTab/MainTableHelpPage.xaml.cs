/*
 * Group help page for the main table view commands (tables, columns and level). It gives search a
 * Bulgarian summary, keyword list and title through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab {
    public partial class MainTableHelpPage : Page, ISearchable {
        /// <summary>
        /// Uses \r\n line breaks, unlike the acting pages, which use \n and » bullets.
        /// </summary>
        public string ShortDescription => "В тази група попадат функциите за: " +
                                          "\r\n- Таблици" +
                                          "\r\n- Колони" +
                                          "\r\n- Ниво";

        public List<string> Hints => hints;
        /// <summary>
        /// Holds every keyword of the tables, columns and level sub-pages exactly once, in the
        /// order those pages list them.
        /// </summary>
        private List<string> hints = new List<string> { "изглед", "таблица", "таблици", "основна", "смяна", "промяна",
                                                        "колона", "колони", "показване", "покажи", "скриване", "скрий", 
                                                        "стандартна", "Нвр", "преки", "разходи", "изчисления", "единични",
                                                        "цени", "единична", "цена", "ЧЧ", "човеко", "часове", "ЧД", "дни",
                                                        "структура", "йерархия", "сгъване", "разгъване", "дървовидна",
                                                        "дърво", "клон", "поклон", "обект", "подобект"};

        string ISearchable.Title { get { return this.Title; } }

        public MainTableHelpPage() {
            InitializeComponent();
        }
    }
}
