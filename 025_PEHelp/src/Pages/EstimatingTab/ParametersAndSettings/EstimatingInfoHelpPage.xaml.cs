/*
 * Makes the help page for the object-information dialog searchable, returning a summary that lists
 * the fields to fill in, a keyword list and the page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class EstimatingInfoHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Each list item ends with its own "\r\n", except the last, which closes the
                // string.
                return "Командата стартира диалогов прозорец с информация за обекта.\r\n\r\n" +
                    "В него се попълват най-важните данни за обекта:\r\n" +
                    "- име на обекта\r\n- тип на обекта\r\n- име на инвеститори и изпълнители\r\n- друга подробна информация.";
            }
        }
        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>()
        {
            "обект",
            
            "име","иневеститор","изпълнител","тип"
        };
        public EstimatingInfoHelpPage()
        {
            // Loads the page's XAML before the search reads Title.
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
