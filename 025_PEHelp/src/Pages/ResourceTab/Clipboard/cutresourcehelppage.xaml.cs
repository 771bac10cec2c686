/*
 * Supplies the help entry for the cut command on analysis resources: a description of several
 * paragraphs and a keyword list, both exposed through ISearchable alongside the page's WPF title.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Clipboard
{
    /// <summary>
    /// Interaction logic for CutResourceHelpPage.xaml
    /// </summary>
    public partial class CutResourceHelpPage : Page ,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Pairs of Environment.NewLine put a blank line between the three paragraphs, and
                // the string is rebuilt on every read.
                return "Командата служи за изрязване на ресурс от анализа или клипборда и вмъкване на друго място." + Environment.NewLine + Environment.NewLine +
                    "При изпълнение на командата 'Изрежи' (Cut), ресурса не се изтрива, а се запазва в клипборда." + Environment.NewLine + Environment.NewLine +
                    "След изрязването той може да бъде вмъкнат на указано от нас място.";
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
        /// Holds the Bulgarian search keywords plus the English command name, and the list is
        /// created once per page instance.
        /// </summary>
        List<string> hints = new List<string>() { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "изрязване", "изрежи", "cut" };
        public CutResourceHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
