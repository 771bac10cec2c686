/*
 * Explains the status bar at the bottom of the main window, where chosen calculated values are
 * shown with their current figures, and offers it to search with Bulgarian and English keywords.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.MainScreen
{
    /// <summary>
    /// Interaction logic for StatusBarHelpPage.xaml
    /// </summary>
    public partial class StatusBarHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Five sentences, each followed by two Environment.NewLine except the last, so the
                // text shows a blank line between every sentence.
                return "Това е последният елемент от общия изглед на програмата." + Environment.NewLine + Environment.NewLine +
                    "Намира се в долната част на екрана." + Environment.NewLine + Environment.NewLine +
                    "В тази лента може да се вмъква различна изчислителна информация в зависимост от нашите нужди." + Environment.NewLine + Environment.NewLine +
                    "С бутона за избор на информация може да се посочи всяка изчислителна информация, която искаме да следиме по всяко време." + Environment.NewLine + Environment.NewLine +
                    "Тази информация ще я виждаме в лентата със състоянието по всяко време с актуалните стойности.";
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
        /// Lists "status" and "bar" apart as well as the joined form, so either spelling can match.
        /// </summary>
        List<string> hints = new List<string>() { "статус", "бар", "статусбар", "statusbar", "status", "bar" };
        public StatusBarHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
