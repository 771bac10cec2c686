/*
 * Help page for the preset view templates of the main table, listing five templates in its
 * Bulgarian summary. It exposes the summary, keywords and title to search through ISearchable, and
 * the constructor only loads the XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.MainTable {

    public partial class TablesHelpPage : Page, ISearchable {
        /// <summary>
        /// The template names sit one per line after a \r\n\r\n break, and the closing paragraph
        /// starts after another blank line.
        /// </summary>
        public string ShortDescription => "С този се стартират команди, които променят изгледа в основната таблица, " +
                                          "чрез различни предварително подбрани шаблони." +
                                          "\r\n\r\nТакива изгледи са:" +
                                          "\r\n- Стандартна таблица" +
                                          "\r\n- Стандартна таблица с влючено Нвр" +
                                          "\r\n- Таблица с преки разходи и начисления" +
                                          "\r\n- Таблица с разбивка на единичните цени" +
                                          "\r\n- Таблица с човеко - часове" +
                                          "\r\n\r\nПрограмата позволява бърза промяна на различни изгледи при работа със сметката в зависимост желанието на " +
                                          "потребителя.";

        public List<string> Hints => hints;
        /// <summary>
        /// The keywords follow the template list in order, from стандартна and Нвр through direct
        /// costs and unit prices to ЧЧ, човеко, часове, ЧД and дни.
        /// </summary>
        private List<string> hints = new List<string> { "изглед", "таблица", "таблици", "основна", "смяна", "промяна", "стандартна", 
                                                        "Нвр", "преки", "разходи", "изчисления", "единични", "цени", "единична", 
                                                        "цена", "ЧЧ", "човеко", "часове", "ЧД", "дни" };

        string ISearchable.Title { get { return this.Title; } }

        public TablesHelpPage() {
            InitializeComponent();
        }
    }
}
