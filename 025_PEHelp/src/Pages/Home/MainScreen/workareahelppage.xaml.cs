/*
 * Describes the main work area that holds the estimate template with its header and working part,
 * exposing the description and keywords through ISearchable.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.MainScreen
{
    /// <summary>
    /// Interaction logic for WorkAreaHelpPage.xaml
    /// </summary>
    public partial class WorkAreaHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Four sentences separated by double Environment.NewLine, so each one appears as
                // its own paragraph.
                return "Работната област на сметката заема най - голямата част от работното пространство." + Environment.NewLine + Environment.NewLine +
                    "Там е разполжен шаблона със сметката, който съдържа заглавна част (антетка) и работна част." + Environment.NewLine + Environment.NewLine +
                    "Програмата позволява да се променя изгледа на този шаблон в зависимост от дейността, която изпълняваме." + Environment.NewLine + Environment.NewLine +
                    "Промяната на шаблона става от раздела изглед.";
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
        /// The same three keywords as the ribbon page's list, so a search on any of them matches
        /// both pages.
        /// </summary>
        List<string> hints = new List<string>() { "ribon", "рибон", "команди" };
        public WorkAreaHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
