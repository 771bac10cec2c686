/*
 * Help page for the command that changes the letter case of the selected resource's name, served
 * through ISearchable.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class ChangeCaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Lists the three case options as bullets between blank-line-separated paragraphs.
                // The last paragraph says that pressing the command again moves between those
                // states.
                return
                    "Командата служи за промяна на размера на буквите на името на избраният ресурс."+ System.Environment.NewLine + System.Environment.NewLine + 
                    "Тя има три опции:" + System.Environment.NewLine + 
                    "- всички букви главни" + System.Environment.NewLine + 
                    "- само първата главна" + System.Environment.NewLine + 
                    "- всички малки" + System.Environment.NewLine + System.Environment.NewLine + 
                    "Смяната между различните състояния става след повторно натискане на командата.";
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
        /// Besides the shared resource terms, this list holds words for text, size, and upper- or
        /// lower-case letters, so terms about capitalisation are among this page's keywords.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "труд", "работник", "материал", "материали", "механизация", "размер", "текст", "галвна", "главни", "малка", "малки", "буква", "букви" };
        public ChangeCaseHelpPage()
        {
            InitializeComponent();
        }
    }
}
