/*
 * Acts as the overview help entry for the start screen, listing the topics it groups (object
 * information, notes, file organisation, support and settings) and exposing them with four search
 * keywords.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.StartScreen
{
    /// <summary>
    /// Interaction logic for StartSceeenHelpPage.xaml
    /// </summary>
    public partial class StartSceeenHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The program name is joined in as a separate literal, and each list item after it
                // is closed by Environment.NewLine except the last.
                return "Като фунцкионалност 'стартовия екран' в " +
                    "Project Estimator" +
                    " обхваща следните отделни теми:"
                    + Environment.NewLine +
                    "- Информация за обекта" + Environment.NewLine +
                    "- Бележки" + Environment.NewLine +
                    "- Файлова организация" + Environment.NewLine +
                    "- Поддръжка и настройка";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "стартов", "екран", "start", "screen" };
        public StartSceeenHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
