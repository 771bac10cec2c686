/*
 * Help page for the drop-down that shows or hides columns of the selected table, exposing a
 * Bulgarian summary, keyword list and title to search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ViewTab.MainTable {

    public partial class ColumnsHelpPage : Page, ISearchable {
        public string ShortDescription => "С този бутон се стартира падащо меню, от което могат да се скриват и показват колоните в избраната таблица." +
                                            "\r\n\r\nТова става с нанасяне на отметка в бялото квадратче." +
                                            "\r\n\r\nПо този начин могат да се показват само колоните, от които има нужда потрбителя.";

        public List<string> Hints => hints;
        /// <summary>
        /// Shares its first six keywords with the tables page and adds the column and show/hide
        /// terms; all of them also appear in the main table group list.
        /// </summary>
        private List<string> hints = new List<string> { "изглед", "таблица", "таблици", "основна", "смяна", "промяна",
                                                        "колона", "колони", "показване", "покажи", "скриване", "скрий" };

        string ISearchable.Title { get { return this.Title; } }

        public ColumnsHelpPage() {
            InitializeComponent();
        }
    }
}
