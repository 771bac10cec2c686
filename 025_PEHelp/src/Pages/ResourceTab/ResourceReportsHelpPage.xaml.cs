/*
 * Help page for the resources tab's reports group: a WPF Page whose two ISearchable members hand
 * out a fixed Bulgarian description and a fixed keyword list, with no other state or behaviour.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab
{
    public partial class ResourceReportsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The text is concatenated anew on each read. Each pair of Environment.NewLine
                // values leaves a blank line, which splits the text into an intro, a list of the
                // four report kinds and a closing paragraph.
                return
                    "В групата за справки попадат командите за извеждане на обобщени справки за ресурсите." + System.Environment.NewLine + System.Environment.NewLine + 
                    "Те са следните видове:" + System.Environment.NewLine + 
                    "- Справка 'Труд'" + System.Environment.NewLine + 
                    "- Справка 'Материали'" + System.Environment.NewLine + 
                    "- Справка 'Механизация'" + System.Environment.NewLine + 
                    "- Справка 'Други'" + System.Environment.NewLine + System.Environment.NewLine + 
                    "Програмата позволява в тях да бъдат извършвани промени, които ще се отразят веднага във всеки един анализ.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "справки", "заместване", "замести", "replace"};
        public ResourceReportsHelpPage()
        {
            InitializeComponent();
        }
    }
}
