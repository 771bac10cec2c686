/*
 * Gives the overview help entry for the Excel export group by listing its commands, and it carries
 * the broadest keyword list of the export pages, so many norm, resource, price and cost terms lead
 * here.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ExportTab
{
    /// <summary>
    /// Interaction logic for ExcelExportsHelpPage.xaml
    /// </summary>
    public partial class ExcelExportsHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The heading has a single break before the list, and each of the seven commands
                // sits on its own line with none after the last.
                return "В групата 'Експорт на таблици към Excel' попадат командите за експорт:" + Environment.NewLine +
                    "- Групов експорт" + Environment.NewLine +
                    "- Експортиране на КСС" + Environment.NewLine +
                    "- Експортиране на анализи" + Environment.NewLine +
                    "- Експорт производителност" + Environment.NewLine +
                    "- Експортиране разпределението на ресурсите" + Environment.NewLine +
                    "- Експортиране на Акт 19" + Environment.NewLine +
                    "- Други налични експорти";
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
        /// The same keywords as the group export page with "групов" added at the front, so most
        /// export searches return both pages.
        /// </summary>
        List<string> hints = new List<string>() { "групов", "експорт", "експортиране", "excel", "Нвр", "норма", "нормо", "време", "НИ", "изработка", "ЧЧ", "човеко", "часове", "ЧД", "дни", "разпределение", "ресурс", "ресурси", "труд", "материали", "механизация", "единични", "единична", "цени", "цена", "преки", "допълнителни", "разходи", "анализ", "анализна", "анализни", "анализи", "цена", "цени" };
        public ExcelExportsHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
