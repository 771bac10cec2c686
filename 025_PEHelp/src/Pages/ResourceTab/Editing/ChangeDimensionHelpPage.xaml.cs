/*
 * Help page for the command that converts a resource's unit of measure, exposed through
 * ISearchable as description text and keywords.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class ChangeDimensionHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Three paragraphs split by doubled Environment.NewLine: what the command does,
                // that it also converts the consumption rate and unit price, and an example of
                // picking tonnes or grams for a resource measured in kilograms.
                return
                    "Тази командата служи за ковертиране на мярката на даден ресурс." + System.Environment.NewLine + System.Environment.NewLine +
                    "Освен, че ще зададе новата дименсия тя ще конвертира разходната норма и единичната цена." + System.Environment.NewLine + System.Environment.NewLine + 
                    "За пример ако сте избрали ресурс с дименсия килограм, програмата ще ви даде възможност да изберете тон, грам и други.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "дименсия", "дименсии", "мярка", "конвертиране"};
        public ChangeDimensionHelpPage()
        {
            InitializeComponent();
        }
    }
}
