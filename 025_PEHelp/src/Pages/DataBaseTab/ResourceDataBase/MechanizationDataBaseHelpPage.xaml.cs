/*
 * Supplies the searchable text for the help page of the button that opens the construction
 * machines library, where each machine has a code, a unit and a correction coefficient.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.ResourceDataBase
{
    public partial class MechanizationDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get { return "С този бутон се стартира 'Електронната библиотека Машини' (Електронна база с видове строителни машини).\r\n\r\nОсвен кодовете за всяка машина са дефинирани мярка и коефицент за корекция."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// Holds only database and machine terms, with no labour or material words.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "база",
                    "бази",
                    "данни",
                    "ресурси",
                    "машина",
                    "машини",
                    "механизация"
               };

        public MechanizationDataBaseHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit so the interface Title maps onto the inherited Page.Title.
        /// </summary>
        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
