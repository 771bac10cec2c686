/*
 * Help page for replacing text in a position's basis, description and unit, noting that values
 * inside the analysis are not replaced. It is exposed to the help search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Editing
{
    /// <summary>
    /// Interaction logic for ReplaceHelpPage.xaml
    /// </summary>
    public partial class ReplaceHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"Заместването в сметка ще ви позволи да замествате в основанието, описанието и дименсията на дадена позиция.

Тази команда не замества стойности вътре в анализа.";
            }
        }
        /// <summary>
        /// Five keywords: the replacement term plus row, position and structure words.
        /// </summary>
        List<string> hints = new List<string>() { "заместване", "ред", "редове", "позиция", "структура"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;


        public ReplaceHelpPage()
        {
            InitializeComponent();
        }
    }
}
