/*
 * Help page on the quantity estimate of drawings. Through PECore.ISearchable it exposes a constant
 * summary and keywords to search, and the constructor loads the page content from markup.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.QuantitiesTab
{
    /// <summary>
    /// Interaction logic for QuantitiesEstimateHelpPage.xaml
    /// </summary>
    public partial class QuantitiesEstimateHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The second bullet lists estimate keywords in capitals. Lower-case forms such as
                // "по вп" and "закръгли" appear in Hints.
                return "Количествената сметка на чертежите - редове със заявки към маркировките.\r\n\r\n" +
 
                       "» Нови к-ва → Данни → Сметка\r\n" +
                       "» ПО [Ниво], РЕД, РЪЧНО, ПО ВП, ЗАКРЪГЛИ\r\n" +
                       "» Проверки, шаблони, Excel, Към сметката";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "шаблон" is shared with the measuring and script editor pages, and "към сметката" with
        /// ScriptsActionsHelpPage.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "количествена сметка", "кс", "заявка", "раздел", "по ниво", "ред",
            "ръчно", "по вп", "закръгли", "шаблон", "към сметката"
        };
        /// <summary>
        /// InitializeComponent builds the elements declared in the page markup.
        /// </summary>
        public QuantitiesEstimateHelpPage()
        {
            InitializeComponent();
        }
    }
}
