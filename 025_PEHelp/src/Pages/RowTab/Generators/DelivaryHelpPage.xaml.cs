/*
 * Help page for the command that creates an analysis covering delivery only, used when a new
 * position is chosen. It supplies its description, keywords and title to the help search through
 * ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for DelivaryHelpPage.xaml
    /// </summary>
    public partial class DelivaryHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"Командата 'Генерирай доставка', позволява създаването на анализ само на доставка.

Тази команда се използва, когато избереме нова позиция да генерираме анализ само за доставка.";
            }
        }
        /// <summary>
        /// Singular and plural forms are both listed, so a query in either form has a literal entry
        /// to match.
        /// </summary>
        List<string> hints = new List<string>() { "генератор", "генератори", "доставка", "доставки", "анализ", "анализи"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public DelivaryHelpPage()
        {
            InitializeComponent();
        }
    }
}
