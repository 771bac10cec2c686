/*
 * Supplies the searchable text for the help page on comparing the open estimate with a file, where
 * items are matched by basis, description and unit and differences are highlighted in colour.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class CompareHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            // Uses \n escapes only, and '»' marks each bullet line.
            get { return "Съпоставка на отворената сметка с файл.\n\n» Напасване по основание, описание и мярка\n» Разликите се открояват с цвят"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        private List<string> hints = new List<string>
                {
                    "сравнение",
                    "сравни",
                    "разлики",
                    "версии",
                };

        public CompareHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
