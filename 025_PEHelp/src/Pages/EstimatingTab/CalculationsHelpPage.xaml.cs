/*
 * Publishes the help page for the command that sets every coefficient to '1', giving the search a
 * four-paragraph summary, keywords and the WPF page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab
{
    public partial class CalculationsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Each "\r\n\r\n" inserts a blank line, splitting the text into four paragraphs:
                // what the command does, where coefficients live, how it avoids manual edits, and
                // its effect on calculations.
                return "Тази команда позволява, програмата да приравни автоматично всички коефициент с '1'." +
                    "\r\n\r\n" +
                    "Коефициентите са параметър на всеки ресурс. Всеки анализ може да съдържа коефициенти на няколко места." +
                    "\r\n\r\n" +
                    "Съответно с тази функция без да обхождате анализите на всичките позиции от сметката ръчно можете да зададете да бъдат '1'." +
                    "\r\n\r\n" +
                    "С това този параметър няма да взима участие в изчисленията.";
            }
        }
        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>()
        {
            "сметка",

            "изчисления","коефициенти","К","зануляване","почистване"
        };
        public CalculationsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
