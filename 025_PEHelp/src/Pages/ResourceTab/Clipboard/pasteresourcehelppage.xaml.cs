/*
 * Gives the paste-resource command its help description and search keywords through ISearchable,
 * paired with the Page title.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Clipboard
{
    /// <summary>
    /// Interaction logic for PasteResourceHelpPage.xaml
    /// </summary>
    public partial class PasteResourceHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The first sentence ends with a space before its line breaks, and the
                // resource-type list below uses single breaks so its items stay on adjacent lines.
                return "Командата служи за вмъкване на ресурс в анализа от клипборда. " + Environment.NewLine + Environment.NewLine +
                    "Достатъчно е да сте копирали ресурса, който трябва да бъде вмъкнат." + Environment.NewLine + Environment.NewLine +
                    "Командата важи за типовете ресурси:" + Environment.NewLine +
                    "- работници" + Environment.NewLine +
                    "- материали" + Environment.NewLine +
                    "- машини" + Environment.NewLine +
                    "- други";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        /// <summary>
        /// Shares its resource keywords with the cut and copy pages and adds only paste terms, so a
        /// generic term such as "ресурс" matches all three pages.
        /// </summary>
        List<string> hints = new List<string>() { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "вмъкване", "вмъкни", "paste" };
        public PasteResourceHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
