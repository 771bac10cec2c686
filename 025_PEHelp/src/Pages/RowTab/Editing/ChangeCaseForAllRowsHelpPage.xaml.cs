/*
 * Help page for the letter-case command applied to the descriptions of all branches and rows in
 * the estimate. It has the same three states as the resource version, and each press moves to the
 * next. The page supplies its description, keywords and title through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Editing
{
    /// <summary>
    /// Interaction logic for ChangeCaseForAllRowsHelpPage.xaml
    /// </summary>
    public partial class ChangeCaseForAllRowsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"Командата служи за промяна на размера на буквите на описанията на всички клонове и редове в сметката.

Тя има три опции:
- всички букви главни
- само първата главна
- всички малки

Смяната между различните състояния става след повторно натискане на командата.";
            }
        }
        /// <summary>
        /// Shares the letter-case terms with the resource page's list; the row, position and
        /// whole-estimate words are what set the two lists apart.
        /// </summary>
        List<string> hints = new List<string>() { "описание", "текст", "всички", "малки", "големи", "букви", "буква", "ред", "позиция", "редове", "позиции", "цяла", "цялата", "сметка" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        public ChangeCaseForAllRowsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
