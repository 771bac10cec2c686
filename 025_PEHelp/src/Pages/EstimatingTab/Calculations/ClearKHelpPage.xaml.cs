/*
 * Supplies the searchable text for the help page of the command that sets every resource
 * coefficient in the estimate to 1, together with search keywords and the page title.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class ClearKHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return @"Тази команда позволява, програмата да приравни автоматично всички коефициент с '1'.

Коефициентите са параметър на всеки ресурс. Всеки анализ може да съдържа коефициенти на няколко места.

Съответно с тази функция без да обхождате анализите на всичките позиции от сметката ръчно можете да зададете да бъдат '1'.

С това този параметър няма да взима участие в изчисленията."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// The single-letter keyword is the Cyrillic 'К', which is a different character from the
        /// Latin K.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "сметка",
                    "изчисления",
                    "коефициенти",
                    "К",
                    "зануляване",
                    "почистване"
               };

        public ClearKHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit implementation so that the interface's Title maps onto the inherited Page.Title
        /// instead of declaring a second property.
        /// </summary>
        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
