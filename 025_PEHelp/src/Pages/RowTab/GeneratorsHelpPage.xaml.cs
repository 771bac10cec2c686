/*
 * Section help page for the generators that create or adjust an analysis automatically:
 * calibration, multiplying by a coefficient, converting by dimension, delivery and ratio
 * generation. It feeds the help search through ISearchable, and its keywords repeat terms that the
 * individual generator pages also list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PECore;

namespace PEHelp.Pages.RowTab
{
    /// <summary>
    /// Interaction logic for GeneratorsHelpPage.xaml
    /// </summary>
    public partial class GeneratorsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return 
@"Този раздел съдържа документация за функции на програмата за автоматично създаване или промяна на анализи.

В него ще намерите информация за функции, като:
- калибриране на анализ
- умножаване(конвертиране) с коефицинт
- конвертиране по дименсия
- генериране на анализ за доставка
- генериране на анализ по съотношение";
            }
        }
        List<string> hints = new List<string>() { "генератор", "генератори", "ред", "анализ", "анализи", "доставка", "доставки", "съотношение", "пропорция",
                                                  "изравни", "изравняване", "калибриай", "калибриране", "умножаване", "умножи", "коефициент", "конвертирай",
                                                  "конвертиране"};
        public List<string> Hints
        {
            get
            {
                return hints;
            }
        }

        public GeneratorsHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// It is placed after the constructor here, but member order has no effect, and it still
        /// forwards to the Page's Title.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
