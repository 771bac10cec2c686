/*
 * Describes the three ways of importing a bill of quantities from Excel as a short searchable help
 * entry.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.StartScreen
{
    public partial class ExcelImportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Uses "\n" line breaks, like the what's-new page, rather than
                // Environment.NewLine.
                return "Три начина за импорт на КСС от Excel:\n\n" +
                    "» Стандартен — по структурата на файла\n" +
                    "» Разширен — плоски редове с напасване\n" +
                    "» С единични цени";
            }
        }
        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// "импорт" and "excel" also appear in the file organisation page's keywords, so those
        /// searches reach both pages.
        /// </summary>
        List<string> hints = new List<string>() { "импорт", "excel", "ксс", "количествена" };
        public ExcelImportHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
