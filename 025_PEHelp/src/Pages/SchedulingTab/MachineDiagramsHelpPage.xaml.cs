/*
 * Help page on machine diagrams. It exposes a constant summary and keywords to search through
 * PECore.ISearchable, and it builds its content from markup on construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PEHelp.Pages.SchedulingTab
{
    /// <summary>
    /// Interaction logic for MachineDiagramsHelpPage.xaml
    /// </summary>
    public partial class MachineDiagramsHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // A heading and three "» " lines joined with "\n".
                return "Стъпаловидни диаграми за всеки вид машина.\n\n" +
                       "» Оцветяване под/над средното ниво\n" +
                       "» Оси, отрязани до периода на работа\n" +
                       "» Машинодни на обекта, машиносмени по норма и недостиг";
            }
        }

        public List<String> Hints { get { return hints; } }
        /// <summary>
        /// "механизация" also appears in the activity and machine-schedule lists, so three pages
        /// share that keyword.
        /// </summary>
        List<String> hints = new List<string>()
        {
            "механизация", "диаграми", "видове", "машиносмени",

        };
        public MachineDiagramsHelpPage()
        {
            InitializeComponent();
        }

    }
}
