/*
 * Supplies the help page for the project dialog that sets the start date and calendar. It exposes
 * a summary and keywords for ISearchable, and XAML supplies the content.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.SchedulingTab
{
    public partial class ProjectSettingsHelpPage : Page, ISearchable
    {
        public string ShortDescription => "Диалогът „Проект“ задава началната дата и календара на графика.\n\n» Работни дни — уикендите се пропускат и защриховат\n» Календарни дни — 7-дневна седмица";

        public List<string> Hints { get => hints; }
        /// <summary>
        /// The field is not readonly, so reassigning it changes what Hints returns from then on.
        /// </summary>
        private List<string> hints = new List<string>() { "проект", "календар", "дата", "работни", "почивни" };

        public ProjectSettingsHelpPage()
        {
            InitializeComponent();
        }
    }
}
