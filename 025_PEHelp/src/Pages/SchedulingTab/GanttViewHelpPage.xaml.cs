/*
 * Help page for the Gantt view. It gives search a fixed summary and keywords via
 * PECore.ISearchable, and InitializeComponent in the constructor builds the page content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PEHelp.Pages.SchedulingTab
{
    /// <summary>
    /// Interaction logic for GanttViewHelpPage.xaml
    /// </summary>
    public partial class GanttViewHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Bullets begin with "» " after a blank line, in the same layout as the other
                // scheduling pages.
                return "Линейният график е таблица + гант чарт върху обща ос.\n\n" +
                       "» Мащаби от дни до години; теоретични или реални дати\n" +
                       "» Пренасяне на текстове с еднакви височини в таблица и гант\n" +
                       "» Общ скрол, критичен път в цвета на схемата";
            }
        }

        public List<String> Hints { get { return hints; } }
        /// <summary>
        /// Keywords are lower-case single words such as "гант" and "ос".
        /// </summary>
        List<String> hints = new List<string>()
        {
            "линеен", "гант", "таблица", "мащаб", "ос",

        };
        public GanttViewHelpPage()
        {
            InitializeComponent();
        }

    }
}
