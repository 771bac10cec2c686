/*
 * Supplies the searchable text for the help page of the recalculate-estimate command: a
 * one-sentence description, search keywords and the title from the WPF Page.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class RefreshHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "Тази команда позволява преизчисляване на сметката след направени корекции."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Returned by Hints as this same instance, not a copy.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "сметка",
                    "изчисления",
                    "резултати",
                    "преизчисляване",
                    "изчисли",
               };

        public RefreshHelpPage()
        {
            // Loads the page's XAML markup into this instance.
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
