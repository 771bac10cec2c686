/*
 * Help page on script actions run after a button. It exposes the longest summary and keyword list
 * of these pages to search through PECore.ISearchable, and its constructor loads the page markup.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ScriptsTab
{
    /// <summary>
    /// Interaction logic for ScriptsActionsHelpPage.xaml
    /// </summary>
    public partial class ScriptsActionsHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Six "» " bullets follow the heading, each ended by "\r\n" except the last, so
                // the text has no trailing line break.
                return "Действията на скриптовете след бутон.\r\n\r\n" +

                       "» ДОБАВИ РЕД В СМЕТКА - с потвърждение и една стъпка Назад\r\n" +
                       "» ПРОМЕНИ - цени, норми и количества; примерът „Цени по коефициент“\r\n" +
                       "» Чакащите редове и лентата над сметката\r\n" +
                       "» ИЗНЕСИ В EXCEL, ПОКАЖИ\r\n" +
                       "» ФАЙЛ, ПАПКА, ПРОЧЕТИ и ПРЕОБРАЗУВАЙ - стари формати, Excel, количества, график\r\n" +
                       "» ПРЕМЕСТИ, ЛИМИТ и НАПРЕДЪК - изчисления по ресурси (RCPSP) с организационни връзки";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Holds 31 entries, mixing multi-word phrases such as "организационни връзки", format
        /// names like "pe4", "efo" and "bak", and "цени × к" with a multiplication sign. A search
        /// would need that exact character to match that entry.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "износ на база", "база в excel", "анализи", "ресурси",
            "промени", "цени", "коефициент", "цени × к", "индексация",
            "добави ред", "прехвърли в сметката", "към сметката",
            "чакат", "изнеси", "excel", "покажи", "бутон", "назад",
            "файл", "папка", "прочети", "преобразувай", "pe4", "pe5",
            "efo", "bak", "премести", "rcpsp", "лимит", "напредък",
            "организационни връзки"
        };

        /// <summary>
        /// Builds the page content declared in markup; the Hints list is already filled by its
        /// field initializer.
        /// </summary>
        public ScriptsActionsHelpPage()
        {
            InitializeComponent();
        }
    }
}
