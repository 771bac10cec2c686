/*
 * Supplies the help page on percentages for additional costs by resource type. It offers a
 * constant summary and keywords through ISearchable, with its body in XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.AdditionalValuesTab
{
    public partial class AdditionalCostsHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Проценти за допълнителни разходи по типове ресурси.\n\n» Общи за сметката\n» Специфични за ред (бутонът Спец.)";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "допълнителни", "разходи", "проценти", "спец" };

        public AdditionalCostsHelpPage()
        {
            // Without this call the page's XAML elements are never created.
            InitializeComponent();
        }
    }
}
