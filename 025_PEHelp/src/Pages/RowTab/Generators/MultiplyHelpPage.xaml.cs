/*
 * Help page for the command that scales every consumption norm in an analysis by one correction
 * coefficient, for example when moving a calculation from m2 to m3 or from tonnes to kilograms.
 * Search data is exposed through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for MultiplyHelpPage.xaml
    /// </summary>
    public partial class MultiplyHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return 
@"Командата 'Умножи с коефицент', позволява коригирането на анализ с посочен корекционен коефициент.

Тя се използва, когато е необходимо да  променим изчисленията от една дименсия в друга. 

Примерно от м2 в м3, или от тон в кг. С корекционният коефициент се променят всички разходни норми намиращи се в анализа.";
            }
        }
        List<string> hints = new List<string>() { "умножаване", "умножи", "коефициент", "конвертирай", "конвертиране", "анализ", "анализи", "позиция", "позиции"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        /// <summary>
        /// Forwards to Page.Title, so no separate title is stored for the search.
        /// </summary>
        string ISearchable.Title => Title;

        public MultiplyHelpPage()
        {
            InitializeComponent();
        }
    }
}
