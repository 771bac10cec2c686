/*
 * Help page for the button that shows or hides the unit-results panel, made available to the help
 * search through ISearchable. The search reads ShortDescription, Hints and Title, and none of them
 * change for the life of the page. The visible content comes from the XAML that the constructor
 * loads.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel
{
    /// <summary>
    /// Interaction logic for UnitResultPanelHelpPage.xaml
    /// </summary>
    public partial class UnitResultPanelHelpPage : Page, ISearchable
    {
        /// <summary>
        /// The text lines start at column zero because a verbatim literal keeps every character, so
        /// any indentation would become part of the returned string.
        /// </summary>
        public string ShortDescription
        {
            get
            {
                return
@"С този бутон се показва или скрива панелът 'Единични резултати'.

Функцията на този помощен панел е да визуализира преките разходи, допълнителните разходи, сумарните стойности и печалбата.

Всяка една от тези стойности е разделена на общо, труд, материали, механизация и други. Така сформиранта таблица се съдържа в панела.

Когато се разширява или намалява се скирват стойностите в даденият панел.";
            }
        }
        List<string> hints = new List<string>() { "панел", "помощен", "анализ", "анализи", "показване", "покажи", "скриване", "скрий", "преки", "допълнителни", "разходи",
                                                  "печалба", "общо"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public UnitResultPanelHelpPage()
        {
            InitializeComponent();
        }
    }
}
