/*
 * Supplies the help page on user-added branches and rows in the schedule. It gives ISearchable a
 * fixed summary and keyword list, and the page itself comes from XAML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ScheduleEditingHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The property is expression-bodied, but it returns the same literal text on every read.
        /// </summary>
        public string ShortDescription => "Собствени клонове и редове допълват автоматичните от КСС-то.\n\n» Добавяне преди избрания, на последно място или на горно ниво\n» Свободно местене с Нагоре/Надолу\n» Клипборд както в сметката";

        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>() { "ред", "клон", "собствен", "местене", "редактиране" };

        public ScheduleEditingHelpPage()
        {
            InitializeComponent();
        }
    }
}
