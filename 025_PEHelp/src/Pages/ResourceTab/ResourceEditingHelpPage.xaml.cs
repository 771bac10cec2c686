/*
 * Help page for the editing group of the resources tab. Like the other resource-tab pages, it
 * pairs a fixed multi-line description with a per-instance keyword list, both read through
 * ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab
{
    public partial class ResourceEditingHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Only the last sentence is preceded by a doubled Environment.NewLine, so the
                // eight command bullets sit directly under the heading and the closing sentence
                // stands as its own paragraph.
                return
                    "В групата за 'Редактиране' попадат функциите за:" + System.Environment.NewLine + 
                    "- Добавяне на ресурс тип 'Труд'" + System.Environment.NewLine + 
                    "- Добавяне на ресурс тип 'Материали'" + System.Environment.NewLine + 
                    "- Добавяне на ресурс тип 'Механизация'" + System.Environment.NewLine +
                    "- Добавяне на ресурс тип 'Други'" + System.Environment.NewLine + 
                    "- Изтриване на ресурс" + System.Environment.NewLine + 
                    "- Преместване на ресурс нагоре" + System.Environment.NewLine + 
                    "- Преместване на ресурс надолу" + System.Environment.NewLine + System.Environment.NewLine + 
                    "С тези команди се създава съдържанието на анализа.";
            }
        }
        public List<string> Hints
        {
            get
            {
                // Returns the field itself rather than a copy, so anything that edits the returned
                // list changes this page's keywords for the life of the instance.
                return hints;
            }
        }
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", 
                                                        "добавяне", "добави", "йзтриване", "изтрий", "преместване", "подреждане", "анлиз"};
        public ResourceEditingHelpPage()
        {
            InitializeComponent();
        }
    }
}
