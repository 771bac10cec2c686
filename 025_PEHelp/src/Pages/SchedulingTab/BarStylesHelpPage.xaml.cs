/*
 * Help page on bar colours and texts. It offers search a constant summary and a keyword list
 * through PECore.ISearchable, and its constructor loads the page markup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PEHelp.Pages.SchedulingTab
{
    /// <summary>
    /// Interaction logic for BarStylesHelpPage.xaml
    /// </summary>
    public partial class BarStylesHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Every piece is a string literal, so each call yields the same text.
                return "Диалог за цветовете и текстовете на лентите.\n\n" +
                       "» Четири вида: нормална, критична, собствена, обобщена\n" +
                       "» Палитра в гамата на програмата; схемата се пази във файла\n" +
                       "» Текст преди и след лентата";
            }
        }

        public List<String> Hints { get { return hints; } }
        /// <summary>
        /// The trailing comma and blank line add no entry, so the list holds five keywords.
        /// </summary>
        List<String> hints = new List<string>()
        {
            "цветове", "ленти", "стилове", "палитра", "текстове",

        };
        public BarStylesHelpPage()
        {
            InitializeComponent();
        }

    }
}
