/*
 * Help page on marking data and totals. Through PECore.ISearchable it offers a constant summary
 * and keywords, and its constructor builds the visual content from markup.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.QuantitiesTab
{
    /// <summary>
    /// Interaction logic for QuantitiesDataHelpPage.xaml
    /// </summary>
    public partial class QuantitiesDataHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Made only of literals, so each call returns identical text.
                return "Данните за маркировките и обобщенията.\r\n\r\n" +
 
                       "» Таблица: предмет, височина, бележки, цвят и допълнителни колони\r\n" +
                       "» Справка: групиране и филтър по предмет\r\n" +
                       "» Общо: количествата по страница, вид и предмет";
            } 
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// "таблица" is also a keyword of ScriptsLanguageHelpPage, so both pages carry it.
        /// </summary>
        List<string> hints = new List<string>()
        {
            "таблица", "справка", "общо", "колона", "формула",
            "групиране", "предмет", "височина"
        };
        /// <summary>
        /// InitializeComponent creates the elements declared in the page markup.
        /// </summary>
        public QuantitiesDataHelpPage()
        {
            InitializeComponent();
        }
    }
}
