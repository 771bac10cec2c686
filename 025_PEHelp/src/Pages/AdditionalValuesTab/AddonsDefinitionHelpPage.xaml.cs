/*
 * Supplies the help page on user-defined addons with a code and a formula. Its summary and
 * keywords serve ISearchable, and XAML provides the page.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.AdditionalValuesTab
{
    public partial class AddonsDefinitionHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Собствени начисления с код и формула.\n\n» Дефиниране от диалога\n» Бутон в групата Други за всяко";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// Only three keywords are listed, so Hints always returns exactly these entries.
        /// </summary>
        private List<string> hints = new List<string>() { "начисления", "дефиниране", "непредвидени" };

        public AddonsDefinitionHelpPage()
        {
            InitializeComponent();
        }
    }
}
