/*
 * Supplies the searchable text for the help page of the button that opens the construction
 * materials library. Each material there has a code, a unit and a delivery and storage cost
 * coefficient.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab.ResourceDataBase
{
    public partial class MaterialDataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            // A regular literal with \r\n escapes for its paragraph breaks, so the text keeps
            // Windows line endings regardless of the source file's own line endings.
            get { return "С този бутон се стартира електронната библиотека 'Материали' (Електронна база с видове строителни материали).\r\n\r\nТази база от материали е разработена на база  класификатора по КИД 2008, Продком лист).\r\n\r\nОсвен кодовете са дефинирани мярка и коефицента за доставно складови разходи, за всеки строителен материали."; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        private List<string> hints = new List<string>
                {
                    "база",
                    "бази",
                    "данни",
                    "ресурси",
                    "материал",
                    "материали"
               };

        public MaterialDataBaseHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
