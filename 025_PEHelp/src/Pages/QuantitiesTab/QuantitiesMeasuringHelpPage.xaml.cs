/*
 * Help page on calibration and measuring tools. PECore.ISearchable exposes its fixed summary and
 * keyword list to search, and the constructor builds the page from markup.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PEHelp.Pages.QuantitiesTab
{
    /// <summary>
    /// Interaction logic for QuantitiesMeasuringHelpPage.xaml
    /// </summary>
    public partial class QuantitiesMeasuringHelpPage : Page, PECore.ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // Three "» " bullets after the heading, with lines joined by "\r\n".
                return "Калибрация, инструменти за мерене, прилепване, шаблони.\r\n\r\n" +
 
                       "» Чертеж → Мащаб: две точки и разстоянието в метри\r\n" +
                       "» Дължина, Полилиния, Площ, Брой\r\n" +
                       "» Шаблони с бързи клавиши F1…F12, Ctrl+1…Ctrl+0";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Ten keywords, mostly the tool names from the summary in lower case, such as "полилиния"
        /// and "площ".
        /// </summary>
        List<string> hints = new List<string>()
        {
            "калибрация", "мащаб", "дължина", "полилиния", "площ", "брой",
            "прилепване", "орто", "шаблон", "векторни операции"
        };
        /// <summary>
        /// Loads the markup; nothing else is set up here.
        /// </summary>
        public QuantitiesMeasuringHelpPage()
        {
            InitializeComponent();
        }
    }
}
