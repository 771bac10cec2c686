/*
 * Describes the file operations of the start screen, such as creating, opening, saving and
 * importing estimates, and exposes that text with search keywords through ISearchable.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.StartScreen
{
    /// <summary>
    /// Interaction logic for FileOrganizationHelpPage.xaml
    /// </summary>
    public partial class FileOrganizationHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Each item is its own line ended by Environment.NewLine, and the last item has no
                // trailing break.
                return "Файловата организация на програмата Project Estimator:" + Environment.NewLine +
                    "- Създаване на нов файл(сметка)" + Environment.NewLine +
                    "- Отваряне на сметка на РЕ4" + Environment.NewLine +
                    "- Отваряне на сметка на файлове от предишни версии на РЕ1-3" + Environment.NewLine +
                    "- Запаметяване на файл(сметка)" + Environment.NewLine +
                    "- Импорт на количествена сметка от Excel";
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
        /// Covers file, save and import terms, including "excel", so this page shares that keyword
        /// with the Excel import and export pages.
        /// </summary>
        List<string> hints = new List<string>() { "файл", "нов", "създаване", "семтка", "запис", "запамети", "като", "повторно", "импорт", "импортиране", "excel" };
        public FileOrganizationHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
