/*
 * Help page for the command that adds a new mechanization resource to an analysis, offered through
 * ISearchable as a description and keywords.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ResourceTab.Editing
{
    public partial class AddMechanizationResourceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // After two short paragraphs, the text lists one per line, with no blank lines
                // between them, the six fields the user can edit once the resource exists: name,
                // unit, consumption rate, coefficient, machine price and code.
                return
                    "Командата служи за създаване на нов ресурс тип 'механизация' в анализа." + System.Environment.NewLine + System.Environment.NewLine + 
                    "С кликването на бутона се появява новия ресурс в анализа." + System.Environment.NewLine + System.Environment.NewLine + 
                    "След създаване на ресурса може да бъде коригирано неговото:" + System.Environment.NewLine + 
                    "- име" + System.Environment.NewLine + 
                    "- мерна единица" + System.Environment.NewLine + 
                    "- разходна норма" + System.Environment.NewLine + 
                    "- коефицент" + System.Environment.NewLine + 
                    "- цена на машината" + System.Environment.NewLine + 
                    "- шифър";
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
        /// Unlike the group pages, this list includes the English word add alongside the Bulgarian
        /// terms.
        /// </summary>
        private List<string> hints = new List<string> { "ресурс", "ресурси", "механизация", "добавяне", "добави", "add"};
        public AddMechanizationResourceHelpPage()
        {
            InitializeComponent();
        }
    }
}
