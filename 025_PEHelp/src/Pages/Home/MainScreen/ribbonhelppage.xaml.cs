/*
 * Explains the ribbon that gathers the file commands: its three parts, the button that collapses
 * the commands to the tab strip, and how clicking a tab shows them again.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.MainScreen
{
    /// <summary>
    /// Interaction logic for RibbonHelpPage.xaml
    /// </summary>
    public partial class RibbonHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Single breaks separate the three list items, and double breaks surround the list
                // so the two closing paragraphs stand apart.
                return "Всички команди за работа с файла са събрани в тази част на екрана." + Environment.NewLine + Environment.NewLine +
                    "Ribbon'а се състои от три части:" + Environment.NewLine +
                    "- Лента с раздели" + Environment.NewLine +
                    "- Команди за управление" + Environment.NewLine +
                    "- Лента с групи" + Environment.NewLine + Environment.NewLine +
                    "В долната част на панела се намира бутон, който скрива командите за управление и оставя само лентата с раздели." + Environment.NewLine + Environment.NewLine +
                    "С повторно щракане върху някой от разделите, командите се появяват отново.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "ribon", "рибон", "команди" };
        /// <summary>
        /// InitializeComponent loads the page's XAML, and the hints field is already filled by its
        /// initializer before this body runs.
        /// </summary>
        public RibbonHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
