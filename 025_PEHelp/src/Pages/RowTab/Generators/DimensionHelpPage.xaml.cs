/*
 * Help page for the command that converts a position's unit of measure and rescales its quantity
 * and the consumption norms in its analysis, with kilogram to ton or gram as the example. Search
 * data is exposed through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for DimensionHelpPage.xaml
    /// </summary>
    public partial class DimensionHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
 @"Тази командата служи за ковертиране на мярката на дадена позиция. 

Освен, че ще зададе новата дименсия тя ще конвертира количеството и разходните норми в анализа.

За пример ако сте избрали позиция с дименсия килограм, програмата ще ви даде възможност да изберете тон, грам и други.";
            }
        }
        List<string> hints = new List<string>() { "анализ", "анализи", "конвертиране", "конвертирай", "дименсия", "дименсии", "мярка" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        /// <summary>
        /// Loads DimensionHelpPage.xaml, so the XAML-defined content exists once construction
        /// finishes.
        /// </summary>
        public DimensionHelpPage()
        {
            InitializeComponent();
        }
    }
}
