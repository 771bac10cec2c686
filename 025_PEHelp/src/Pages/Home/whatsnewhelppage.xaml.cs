/*
 * Summarises the main changes across versions 5, 6 and 7 as a short searchable help entry.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.Home
{
    public partial class WhatsNewHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Uses literal "\n" rather than Environment.NewLine, so every break is a single
                // line feed, and "\n\n" leaves one blank line under the heading.
                return
                    "Основното от версии 5, 6 и 7:\n\n" +
                    "» Три подпрограми: Сметка, Актуване, График\n" +
                    "» Варианти, сравнение с файл, автозапис, PDF бланка\n" +
                    "» Много по-бърз старт\n" +
                    "» Обновени бази с норми";
            }
        }
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }
        List<string> hints = new List<string>() { "ново", "версия", "промени", "седем" };
        public WhatsNewHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
