/*
 * Supplies the help entry for the notes section of the start screen: a description in two
 * paragraphs, plus note and task keywords in Bulgarian and English.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.StartScreen
{
    /// <summary>
    /// Interaction logic for NotesHelpPage.xaml
    /// </summary>
    public partial class NotesHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The doubled Environment.NewLine puts a blank line before the sentence saying the
                // panel can be edited.
                return "Тази команда от стартовия екран показва раздел, който дава съкратена информация за целия обект, параметрите с които е ценообразувано, часова ставка, описания и др." + Environment.NewLine + Environment.NewLine +
                    "Панелът с информация е активен и от него могат да се правят корекции.";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "бележки", "бележка", "note", "notes", "задача", "задачи", "task", "tasks", "todo" };
        public NotesHelpPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reachable only through an ISearchable reference, this returns the page's WPF Title
        /// property.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
