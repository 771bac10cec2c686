/*
 * Search-indexed help page for the command that opens and closes the analysis panel on the main
 * screen. ISearchable callers get the description text, a keyword list and the page title, and
 * nothing here changes after construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.ViewTab.AnalysisPanel
{
    /// <summary>
    /// Interaction logic for AnalysisPanelHelpPage.xaml
    /// </summary>
    public partial class AnalysisPanelHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return
@"С този бутон се отваря и затваря помощния панел с анализ на основния екран.

Функциите на този помощен панел са да показват цялото съдържание на посочен ред с позиция от сметката, това не се отнася когато се посочват редовете с клонове и подклонове.

Те съдържат обобщителна информация, която се показва само в основната таблица.

Панелът с анализа може да се отвори и от лентата, намираща се в долната част на основната сметка.";
            }
        }
        /// <summary>
        /// The getter below hands out this same list instance, so a caller that adds or removes
        /// keywords changes them for every later search of this page.
        /// </summary>
        List<string> hints = new List<string>() { "панел", "помощен", "анализ", "анализи", "показване", "покажи", "скриване", "скрий"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        string ISearchable.Title => Title;

        public AnalysisPanelHelpPage()
        {
            InitializeComponent();
        }
    }
}
