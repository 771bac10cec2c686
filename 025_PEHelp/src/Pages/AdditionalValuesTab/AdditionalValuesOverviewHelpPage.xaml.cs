/*
 * Supplies the help page that introduces percentages applied to direct costs. It gives ISearchable
 * a fixed summary and keyword list and loads its content from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.AdditionalValuesTab
{
    public partial class AdditionalValuesOverviewHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Процентите върху преките разходи:\n\n» Допълнителни разходи по типове — общи и за ред\n» Печалба — обща и за ред\n» Дефинирани начисления";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// Several of these keywords also appear on the neighbouring cost and profit pages.
        /// </summary>
        private List<string> hints = new List<string>() { "начисления", "проценти", "печалба", "разходи" };

        public AdditionalValuesOverviewHelpPage()
        {
            InitializeComponent();
        }
    }
}
