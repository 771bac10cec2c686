/*
 * Help page for the activity dialog. Through PECore.ISearchable a search reads its fixed summary
 * and its keyword list, and the constructor builds the visual page from markup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PEHelp.Pages.SchedulingTab
{
    /// <summary>
    /// Interaction logic for ActivityEditHelpPage.xaml
    /// </summary>
    public partial class ActivityEditHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The text is a heading, a blank line, then one "» " line per dialog section.
                // Lines here are joined with "\n" only.
                return "Диалогът „Задача“ събира всичко за една дейност в пет раздела:\n\n" +
                       "» Общи — име, количество, хора\n" +
                       "» Времетраене — предложено, по труд, по механизация или ръчно\n" +
                       "» Механизация — машини и бройки\n" +
                       "» Предшественици — връзки с тип и закъснение\n" +
                       "» Резултати";
            }
        }

        public List<String> Hints { get { return hints; } }
        /// <summary>
        /// Hints returns this very list, so any change a caller makes stays for later searches.
        /// </summary>
        List<String> hints = new List<string>()
        {
            "задача", "дейност", "времетраене", "предшественици", "механизация",

        };
        /// <summary>
        /// InitializeComponent must run first so that the elements declared in markup exist.
        /// </summary>
        public ActivityEditHelpPage()
        {
            InitializeComponent();
        }

    }
}
