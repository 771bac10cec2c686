/*
 * Feeds the help search a two-paragraph summary, three keywords and the page title, using bare
 * "\n" breaks and a "»" bullet like the company-profile page.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    /// <summary>Help page for user-defined resource slots (Тип 01–05).</summary>
    public partial class CustomResourcesHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
                    "Потребителски типове ресурси (Тип 01–05).\n\n" +
                    "» Собствено име и участие в справки, начисления и експорти";
            }
        }

        public List<string> Hints => hints;
        /// <summary>
        /// readonly keeps the field from being reassigned, but the list handed out by Hints is
        /// still the same shared, mutable instance.
        /// </summary>
        private readonly List<string> hints = new List<string>()
        {
            "ресурси", "типове", "потребителски"
        };

        public CustomResourcesHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
