/*
 * Help page introducing quantities on PDF drawings. It gives search a constant summary and
 * keywords through PECore.ISearchable and loads its markup when constructed.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.QuantitiesTab
{
    /// <summary>
    /// Interaction logic for QuantitiesOverviewHelpPage.xaml
    /// </summary>
    public partial class QuantitiesOverviewHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The heading is followed by an empty line and three bullets, each ended by "\r\n"
                // except the last.
                return "Количества, премерени върху PDF чертежи (.peq).\r\n\r\n" +
 
                       "» Файл → Нов → Количества\r\n" +
                       "» Страници → Добави PDF (или пуснете PDF файлове върху изгледа)\r\n" +
                       "» Трим, преименуване и подредба на страниците";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "нови к-ва" is kept in the same short form that the estimate page uses in its menu path.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "количества", "peq", "нови к-ва", "pdf", "чертеж",
            "трим", "прототип", "pe quantities"
        };
        public QuantitiesOverviewHelpPage()
        {
            InitializeComponent();
        }
    }
}
