/*
 * Help page for the resources tab's clipboard group, offered through ISearchable as a description
 * string and a keyword list.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab
{
    public partial class ResourceClipboardHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Three bullet lines follow the heading with single line breaks, and the doubled
                // Environment.NewLine before the last sentence gives that sentence its own
                // paragraph.
                return
                    "В групата на клипборда попадат командите за:" + System.Environment.NewLine + 
                    "- вмъкване (paste) на ресурси от клипборда" + System.Environment.NewLine + 
                    "- копиране (copy) на ресурси от клипборда" + System.Environment.NewLine + 
                    "- изрязване (cut) на ресурси от клипборда" + System.Environment.NewLine + System.Environment.NewLine + 
                    "Командите се използват, когато искате да копирате информация за ресурси от друг ред, друг анализ или друга сметка.";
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
        /// Each page instance builds its own list in this field initializer; these seven words are
        /// the same seven that open the keyword lists of the group and editing pages.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация" };
        public ResourceClipboardHelpPage()
        {
            InitializeComponent();
        }
    }
}
