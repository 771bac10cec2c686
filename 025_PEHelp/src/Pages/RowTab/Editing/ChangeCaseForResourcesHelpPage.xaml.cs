/*
 * Help page for the command that changes the letter case of all resource descriptions in the
 * estimate. Each repeated press moves to the next of three states: all capitals, first letter
 * capital, all lowercase. The page is exposed to the help search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Editing
{
    /// <summary>
    /// Interaction logic for ChangeCaseForResourcesHelpPage.xaml
    /// </summary>
    public partial class ChangeCaseForResourcesHelpPage : Page, ISearchable
    {
        public string ShortDescription 
        {
            get
            {
                return 
@"Командата служи за промяна на размера на буквите на описанията на всички ресурси в сметката.

Тя има три опции:
- всички букви главни
- само първата главна
- всички малки

Смяната между различните състояния става след повторно натискане на командата.";
            }
        }
        List<string> hints = new List<string>() { "описание", "текст", "всички", "малки", "големи", "букви", "буква", "ресурс", "ресурси"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        public ChangeCaseForResourcesHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared after the constructor, it still returns the Page's inherited Title to
        /// ISearchable callers.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
