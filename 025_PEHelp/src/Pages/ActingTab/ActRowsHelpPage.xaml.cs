/*
 * Supplies the help page on rows inside an act. ISearchable reads its constant summary and
 * keywords, and the paired XAML supplies the layout.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.ActingTab
{
    public partial class ActRowsHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Редове в акта:\n\n» Позиция от сметката — избор от КСС-то\n» Непредвидена работа — свободен ред\n» Актувано количество по единичната цена";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "ред", "позиция", "непредвидена", "количество" };

        public ActRowsHelpPage()
        {
            // InitializeComponent comes from the generated partial class and builds the controls
            // declared in the .xaml file.
            InitializeComponent();
        }
    }
}
