/*
 * Help page on editing the estimate structure (adding rows and branches, deleting, clearing an
 * analysis), searchable through the ISearchable description, keywords and title.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab
{
    /// <summary>
    /// Interaction logic for EditingHelpPage.xaml
    /// </summary>
    public partial class EditingHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The space before the @ sits outside the literal, so the returned text starts
                // directly with its first word.
                return
 @"Този раздел съдържа информация относно редактирането на сметка.

В него ще намерите как се:
- добавя ред
- добавя клон
- изтрива
- изтрива анализ";
            }
        }
        List<string> hints = new List<string>() { "изтриване", "премахване", "ред", "клон", "структура", "изчистване", "анализ", "ред", "добавяне", "структура",
                                                  "отгоре", "ред", "редове", "позиция", "позиции", "клон", "клонове"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        /// <summary>
        /// InitializeComponent loads the markup of EditingHelpPage.xaml; the hints field is already
        /// filled by its initializer before this body runs.
        /// </summary>
        public EditingHelpPage()
        {
            InitializeComponent();
        }
    }
}
