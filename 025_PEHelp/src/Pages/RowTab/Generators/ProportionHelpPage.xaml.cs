/*
 * Help page for generating an analysis from labour and material split by a given ratio, for
 * example 20% labour and 80% material. The command becomes active once a new row is chosen in the
 * estimate, and the page is exposed to the help search through ISearchable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab.Generators
{
    /// <summary>
    /// Interaction logic for ProportionHelpPage.xaml
    /// </summary>
    public partial class ProportionHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"Командата 'Генерирай по съотношение' позволява да се направи анализ, в който имате труд и материал и по зададено съотношение между тях, примерно 20% труд и 80 % материал да се направи анализа.

Тази команда става активна след като изберем в сметката нов ред.";
            }
        }
        /// <summary>
        /// Both the ratio and the proportion words are listed, so either term has a literal entry.
        /// </summary>
        List<string> hints = new List<string>() { "съотношение", "пропорция", "ред", "анализ", "анализи", "генератор" };
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public ProportionHelpPage()
        {
            InitializeComponent();
        }
    }
}
