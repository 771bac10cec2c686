/*
 * Exposes one help page to the search through ISearchable: a fixed summary text, a keyword list
 * and the page title, all readable once the constructor has loaded the page's markup.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.ExportTab.ExcelExports

{ 
    public partial class WorkExportHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                return "Тази команда е сред най - използваните, тъй като дава цялата информация за:" +
                    "\r\n- трудоемкостта" +
                    "\r\n- норма времето" +
                    "\r\n- необходимите човеко часове" +
                    "\r\n- необходимите човеко дни" +
                    "\r\n\r\nТези данни са особено полезни при направа на графици и определяне на необходимостта от работна ръка.";
            }
        }
        public List<string> Hints { get => hints; }
        /// <summary>
        /// Export keywords come first, then norm-time and man-hour/man-day terms. Hints returns
        /// this very instance, so edits made by a caller persist.
        /// </summary>
        private List<string> hints = new List<string>()
        {
            "експорт","експортиране","excel",
            
            "Нвр","норма","нормо","време","НИ","изработка",
            
            "ЧЧ","човеко","часове","ЧД","дни"
        };
        public WorkExportHelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This explicit interface member forwards to Page.Title and reads it at call time.
        /// </summary>
        string ISearchable.Title => Title;
    }
}
