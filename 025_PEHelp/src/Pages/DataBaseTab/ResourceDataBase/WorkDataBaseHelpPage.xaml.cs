/*
 * Supplies the searchable text for the help page of the button that opens the labour library of
 * worker specialities. Each speciality has its own code, which the text notes is useful when
 * building resource schedules.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.ResourceDataBase
{
    public partial class WorkDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С този бутон се стартира електронната библиотекта ТРУД (Електронна база със специалности на работници).\r\n\r\nТази база от специалности е разработена съгласно НКПД 2011 (Национален класификатор на професиите и длъжностите).\r\n\r\nВсяка от специалностите е със собствен код. \r\n\r\nТова е полезно при изготвяне на графици с ресурси, където се специфицира неоходимостта от вида на работната ръка."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Keywords cover database terms and labour words in singular and plural forms; search sees
        /// exactly these strings.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "база",
                    "бази",
                    "данни",
                    "ресурси",
                    "труд",
                    "работници",
                    "работник"
               };

        public WorkDataBaseHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the interface Title onto the inherited Page.Title.
        /// </summary>
        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
