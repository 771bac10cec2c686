/*
 * Supplies the searchable text for the help page of the database group. The commands in this group
 * open windows for browsing, searching and copying data from several named databases.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows.Controls;
using PECore;

namespace PEHelp.Pages.DataBaseTab
{
    public partial class DataBaseHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            // Uses \r\n escapes, so the line breaks are Windows-style, unlike the \n escapes used
            // by some sibling pages.
            get { return "В тази група попадат командите за отваряне на прозорци за разглеждане, търсене и копиране на данни от бази данни:\r\n- АСН\r\n- BOX\r\n- РЕМ\r\n- ТНС\r\n- УСН"; }
        }

        public List<string> Hints
        {
            get { return hints; }
        }
        /// <summary>
        /// The BOX database is listed both as Latin 'BOX' and as Cyrillic 'БОКС', so each spelling
        /// is its own entry.
        /// </summary>
        private List<string> hints = new List<string>
                {
                    "база",
                    "бази",
                    "данни",
                    "ресурси",
                    "труд",
                    "работници",
                    "работник",
                    "материал",
                    "материали",
                    "машина",
                    "машини",
                    "механизация",
                    "УСН",
                    "ТНС",
                    "РЕМ",
                    "АСН",
                    "БОКС",
                    "BOX"
               };

        public DataBaseHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title
        {
            get { return Title; }
        }
    }
}
