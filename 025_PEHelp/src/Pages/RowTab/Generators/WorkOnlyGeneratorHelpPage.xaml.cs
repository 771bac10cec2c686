/*
 * Help page for the generator that builds an analysis holding only a labour resource at a given
 * price. It is exposed to the help search through ISearchable with three keywords.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for WorkOnlyGeneratorHelpPage.xaml
    /// </summary>
    public partial class WorkOnlyGeneratorHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A single line with no breaks; the @ prefix changes nothing here because the text
                // contains no backslashes.
                return @"Анализ само с ресурс труд по зададена цена.";
            }
        }

        List<string> hints = new List<string>() { "генератор", "труд", "анализ" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public WorkOnlyGeneratorHelpPage()
        {
            InitializeComponent();
        }
    }
}
