/*
 * Help page for the machine schedule. It answers search through PECore.ISearchable with fixed text
 * and a keyword list, and the constructor loads the page layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PEHelp.Pages.SchedulingTab
{
    /// <summary>
    /// Interaction logic for MachineScheduleHelpPage.xaml
    /// </summary>
    public partial class MachineScheduleHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Built only from literals, so the result never changes between calls.
                return "График на машините по видове и дни.\n\n" +
                       "» Таблица: машинодни, машиносмени по норма, недостиг\n" +
                       "» Наситеността на цвета = брой машини в деня\n" +
                       "» Собствен цвят за всеки вид";
            }
        }

        public List<String> Hints { get { return hints; } }
        /// <summary>
        /// Four keywords, of which "механизация" and "машиносмени" are also in the
        /// MachineDiagramsHelpPage list.
        /// </summary>
        List<String> hints = new List<string>()
        {
            "механизация", "машини", "машиносмени", "график",

        };
        public MachineScheduleHelpPage()
        {
            InitializeComponent();
        }

    }
}
