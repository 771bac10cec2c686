/*
 * Supplies the searchable text for the help page of the estimate validation command. The
 * description lists the checks it runs: a coefficient other than 1, an empty analysis, a zero
 * resource, a missing basis and a missing dimension. The page also provides a keyword list for
 * search matching and the title read from the WPF Page.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class ValidationHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            // A verbatim literal, so its line breaks and blank lines come straight from the source
            // text; it also mentions Alt+Q for clearing the validation marks.
            get { return @"Тази команда позволява да направите няколко проверки след изготвяне на сметката.

Такива проверки са за:
- Различен коефицент от 1
- Празен анализ
- Нулев ресурс
- Липса на основание
- Липса на дименсия

При проверката, програмата маркира всички позиции, които имат проблем и са с пропусната информация.

Следващата стъпка е отстраняване на допуснатите пропуски. След като пропускте са отстранени маркираовката се премахва.

За премахване на резултатите от валидациите можете да използвате комбинацията Alt+Q."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        private List<string> hints = new List<string>
                {
                    "сметка",
                    "изчисления",
                    "резултати",
                    "общо",
                    "валидиране",
                    "валидации",
                    "валидация",
                    "проверка",
                    "проверки",
               };

        public ValidationHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
