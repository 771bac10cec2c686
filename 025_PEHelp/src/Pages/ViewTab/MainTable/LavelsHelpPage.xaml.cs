/*
 * Help page for the command that expands or collapses levels of branches, sub-branches and
 * positions. It is offered to search through ISearchable with a summary, keywords and title.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.MainTable {

    public partial class LavelsHelpPage : Page, ISearchable {
        public string ShortDescription => "С тази команда могат да се отварят или събират нива от клонове, подклонове и позиции." +
                                          "\r\n\r\nСъответно тази команда позволява да се работи по - бързо с големи сметки съдържащи " +
                                          "много клонове и подклонове.";

        public List<string> Hints => hints;
        /// <summary>
        /// Every keyword here also appears in the main table group page's list, which adds the
        /// column and table-template terms.
        /// </summary>
        private List<string> hints = new List<string> { "изглед", "таблица", "таблици", "основна",
                                                        "структура", "йерархия", "сгъване", "разгъване", "дървовидна",
                                                        "дърво", "клон", "поклон", "обект", "подобект" };

        string ISearchable.Title { get { return this.Title; } }

        public LavelsHelpPage() {
            InitializeComponent();
        }
    }
}
