/*
 * Supplies the help page on the profit percentage. It exposes a fixed summary and keywords through
 * ISearchable, and builds its content from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.AdditionalValuesTab
{
    public partial class ProfitHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Процент печалба:\n\n» Общ за сметката\n» Специфичен за ред\n» Диалог за дефиниране";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// Hints returns this two-entry list itself, not a copy.
        /// </summary>
        private List<string> hints = new List<string>() { "печалба", "процент" };

        public ProfitHelpPage()
        {
            InitializeComponent();
        }
    }
}
