/*
 * Exposes the help page for the estimate numbering style, letting the search read its summary, its
 * keywords and the page title; the text and keywords concern numbering and codes.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class PathSettingsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Seven "\r\n" breaks lay out an intro, a three-item list of numbering options and
                // a closing line about the dialog.
                return "Тази команда се отнася за задаване или промяна на стила на изписване на номерацията на сметката." +
                    "\r\n\r\n" +
                    "Тя позволява дефинирането и промяната на номерацията по избор в сметката. Може да се използват:" +
                    "\r\n- малки или големи букви" +
                    "\r\n- римски или арабски числа" +
                    "\r\n- отстояния и др." +
                    "\r\n\r\n" +
                    "Дефинирането на стила става от диалогов прозорец.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Both the singular and plural forms of number and code are listed.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "номерация","номер",
            
            "шифър","шифри",
            
            "дефиниция"
        };
        public PathSettingsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
