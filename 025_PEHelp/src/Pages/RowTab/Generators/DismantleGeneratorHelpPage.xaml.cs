/*
 * Help page for generating a dismantling analysis from an installation analysis, with labour and
 * machinery scaled by a coefficient and no built-in materials. It takes part in the help search
 * through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for DismantleGeneratorHelpPage.xaml
    /// </summary>
    public partial class DismantleGeneratorHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A single-line description, unlike the multi-paragraph texts of the other
                // generator pages.
                return @"Демонтажен анализ от монтажен — труд и механизация с коефициент, без вложени материали.";
            }
        }

        List<string> hints = new List<string>() { "демонтаж", "генератор", "ремонт" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public DismantleGeneratorHelpPage()
        {
            InitializeComponent();
        }
    }
}
