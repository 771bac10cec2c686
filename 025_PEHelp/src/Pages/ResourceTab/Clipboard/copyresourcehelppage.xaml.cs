/*
 * Provides the help entry for copying a resource in an analysis: a description and keywords that
 * ISearchable consumers can search and show next to the page title.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Clipboard
{
    /// <summary>
    /// Interaction logic for CopyResourceHelpPage.xaml
    /// </summary>
    public partial class CopyResourceHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Single Environment.NewLine breaks keep the four resource types as adjacent list
                // lines, while doubled breaks separate the paragraphs before them.
                return "Командата служи за копиране  на ресурс в анализа." + Environment.NewLine + Environment.NewLine +
                    "Достатъчно е да сте маркирали ресурса, който трябва да бъде копиран." + Environment.NewLine + Environment.NewLine +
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
                // Returns the page's own list rather than a copy, so a caller that edits it
                // changes what later searches of this page see.
                return hints;
            }
        }
        List<string> hints = new List<string>() { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "копиране", "копирай", "copy" };
        public CopyResourceHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
