/*
 * Supplies the searchable text for the help page on estimate variants. Variants are snapshots
 * stored inside the file, saved with a name and value, and can be viewed or restored later.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.Calculations
{
    public partial class VariantsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "Снимки на сметката в самия файл.\n\n» Запис на вариант с име и стойност\n» Разглеждане и възстановяване\n» Историята пътува с файла"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keyword list created once per page instance and exposed unchanged through Hints.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "варианти",
                    "вариант",
                    "снимка",
                    "възстановяване",
                };

        public VariantsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
