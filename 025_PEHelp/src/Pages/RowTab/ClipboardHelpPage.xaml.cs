/*
 * Help page that sums up the clipboard commands (copy, cut, paste and Excel export) and registers
 * them with the help search through ISearchable. The keyword list mixes Bulgarian terms with
 * English ones such as copy, cut, paste and excel, so the page has literal entries in both
 * languages.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab
{
    /// <summary>
    /// Interaction logic for ClipboardHelpPage.xaml
    /// </summary>
    public partial class ClipboardHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return 
@"Този раздел описва възможностите за работа с клипборда или по - просто казано различните видове copy, cut и paste.

В него ще намерите информация за функции, като:
- Универсално вмъкване
- Вмъкване само на анализ
- Копиране на ред или клон
- Копиране на анлиз
- Копиране на таблици в Excel
- Копиране на анализи в Excel";
            }
        }
        List<string> hints = new List<string>() { "маркиран", "маркирани", "ред", "редове", "клон", "клонове", "позиция", "позиции", "анализ", "анализи", "таблица",
                                                  "цяла", "копиране", "копирай", "copy", "изрязване", "изрежи", "cut", "вмъкване", "вмъкни", "paste", "анализ",
                                                  "импорт", "импортиране", "import", "excel"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        /// <summary>
        /// As an explicit implementation, this member is reachable only through an ISearchable
        /// reference, and it returns the Page's inherited Title, so both share one value.
        /// </summary>
        string ISearchable.Title => Title;

        public ClipboardHelpPage()
        {
            InitializeComponent();
        }
    }
}
