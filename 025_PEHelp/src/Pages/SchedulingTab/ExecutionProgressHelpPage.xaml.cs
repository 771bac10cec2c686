/*
 * Supplies the help page on execution percentages per activity. Its summary and keywords serve
 * ISearchable, and the paired XAML provides the visible body.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ExecutionProgressHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The headline comes first, then a blank line, then one bullet per line marked with ».
        /// </summary>
        public string ShortDescription => "Процент на изпълнение по дейности.\n\n» Клоновете — по финансовите суми\n» План към статус датата и дни закъснение\n» Отчети по графика или по актовете";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "прогрес", "изпълнение", "процент", "отчет", "дата на отчет" };

        public ExecutionProgressHelpPage()
        {
            InitializeComponent();
        }
    }
}
