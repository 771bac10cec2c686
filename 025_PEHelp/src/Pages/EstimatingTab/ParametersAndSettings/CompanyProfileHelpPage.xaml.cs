/*
 * Feeds the help search a short summary, three keywords and the page title; unlike most pages
 * here, it breaks lines with a bare "\n" and marks bullets with "»".
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    /// <summary>Help page for Company Profile — data used inside the Estimate PDF blank.</summary>
    public partial class CompanyProfileHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
                    "Реквизитите на фирмата за PDF бланката.\n\n" +
                    "» Име, адрес, ЕИК, МОЛ, контакти\n" +
                    "» Общи за всички сметки";
            }
        }

        public List<string> Hints => hints;
        /// <summary>
        /// readonly fixes the list reference, but Hints still returns the same mutable list, so
        /// callers can change its contents.
        /// </summary>
        private readonly List<string> hints = new List<string>()
        {
            "фирма", "реквизити", "бланка"
        };

        public CompanyProfileHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
