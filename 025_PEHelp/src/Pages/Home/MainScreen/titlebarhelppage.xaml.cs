/*
 * Describes the title bar, with its quick-access toolbar, file name and window controls, and
 * supplies matching keywords for search.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home.MainScreen
{
    /// <summary>
    /// Interaction logic for TitleBarHelpPage.xaml
    /// </summary>
    public partial class TitleBarHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The three areas are listed with single breaks after a blank line, and no break
                // follows the final item.
                return "Заглавната лента се намира в горната част на прозореца." + Environment.NewLine + Environment.NewLine +
                    "Тази лента е разделена на три области:" + Environment.NewLine +
                    "- Лента с инструменти за бърз достъп" + Environment.NewLine +
                    "- Име на файла" + Environment.NewLine +
                    "- Управление на прозореца";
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
        /// The keywords cover the quick-access and window commands in Bulgarian and English, such
        /// as save, undo, redo, minimize, maximize and close.
        /// </summary>
        List<string> hints = new List<string>() {"запис","save","връшане","назад","напред","undo","redo","минимизиране","minimize","максимизиране","maximize","затваряне","close","exit" };
        public TitleBarHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
