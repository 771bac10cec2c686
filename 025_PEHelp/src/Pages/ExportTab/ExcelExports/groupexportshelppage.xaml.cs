/*
 * Describes the group export command, which opens a dialog to combine several exports into one
 * workbook with each export on its own sheet, and lists search keywords for it.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.ExportTab.ExcelExports
{
    /// <summary>
    /// Interaction logic for GroupExportsHelpPage.xaml
    /// </summary>
    public partial class GroupExportsHelpPage : Page,ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The doubled Environment.NewLine puts the note about separate sheets in its own
                // paragraph.
                return "Командата 'Групов експорт' отваря диалогов прозорец и служи за комбиниране на различни експорти в един файл." + Environment.NewLine + Environment.NewLine +
                    "Всеки един от експортите се записва в отделен sheet във файла.";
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
        /// Covers export, norm-time, labour, resource, price and cost terms, and the export
        /// overview page uses this same list with "групов" added.
        /// </summary>
        List<string> hints = new List<string>() { "експорт", "експортиране", "excel", "Нвр", "норма", "нормо", "време", "НИ", "изработка", "ЧЧ", "човеко", "часове", "ЧД", "дни", "разпределение", "ресурс", "ресурси", "труд", "материали", "механизация", "единични", "единична", "цени", "цена", "преки", "допълнителни", "разходи", "анализ", "анализна", "анализни", "анализи", "цена", "цени" };
        public GroupExportsHelpPage()
        {
            InitializeComponent();
        }
        string ISearchable.Title => Title;
    }
}
