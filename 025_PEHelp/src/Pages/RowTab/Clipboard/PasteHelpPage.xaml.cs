/*
 * Gives the help search a description, keywords and a title for the general paste page, which
 * lists what the paste commands can bring in from the clipboard.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class PasteHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                return "Командите за вмъкване (paste), позволяват  да се вмъкват от клипборда:\r\n- редове\r\n- клонове\r\n- анализи\r\n- анализи от PE Base\r\n- анализи от PE1, 2 и 3";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Holds only two keywords, the Bulgarian and the English word for paste, which are shared
        /// with the more specific paste pages.
        /// </summary>
        private List<string> hints = new List<string>() { "вмъкване", "paste"};
        #endregion 


        #region Constructors
        public PasteHelpPage()
        {
            InitializeComponent();
        }
        #endregion

        #region HInterface Implementation
        
        string ISearchable.Title
        {
            get { return this.Title; }
        }
		#endregion
    }
}
