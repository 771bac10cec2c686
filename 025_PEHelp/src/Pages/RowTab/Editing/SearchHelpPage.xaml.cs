/*
 * Help page for searching an estimate, whose text lists the extra features: highlighting and
 * counting the results, bulk operations on them such as inserting a resource or analysis, and
 * building composite analyses. Search data is exposed through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Editing
{
    /// <summary>
    /// Interaction logic for SearchHelpPage.xaml
    /// </summary>
    public partial class SearchHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The » characters are literal text used as list markers, where the other pages
                // use hyphens.
                return 
@"Търсенето в сметка ще ви помогне да намерите желаните от вас позиции.

То разполага със серия от допълнителни функции, като:
» Оцветяване на намерените резултати
» Преброяване на намерените резултати
» Масови операции в намерените резултати, като вмъкване на ресурс или анализ
» Съставяне на сборни анализ";
            }
        }
        List<string> hints = new List<string>() { "търсене", "ред", "редове", "позиция", "структура"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public SearchHelpPage()
        {
            InitializeComponent();
        }
    }
}
