/*
 * Gives the help search a description, keywords and a title for the command that pastes rows
 * copied from an Excel selection into the estimate.
 */
using PECore;
using System.Collections.Generic;
using System.Windows.Controls;


namespace PEHelp.Pages.RowTab.Clipboard
{   
    public partial class PasteFromExcelHelpPage : Page, ISearchable
    {
        #region Implements
        public string ShortDescription
        {
            get
            {
                // Warns that only three columns, position name, unit and quantity, should be
                // marked in Excel, and that Copy must be run there first.
                return "Командата 'Вмъкни редове от Excel' позволява вмъкване на избран ред от Excel в сметката.\r\n\r\nПодобно на импорта на сметка от Excel е необходимо да внимавате при маркирането на информацията в таблицата на Excel.\r\n\r\nМаркират се само 'Името на позцицията', 'Мярка' и 'Количество'.\r\n\r\nКомандата се изпълнява след като се стартира командата 'Copy' на маркиран текст в  Excel.";
            }
        }

        public List<string> Hints { get { return hints; } }
        /// <summary>
        /// Holds both the Bulgarian and the English form of import, so either spelling is among the
        /// keywords.
        /// </summary>
        private List<string> hints = new List<string>() { "вмъкване", "ред", "редове", "позиция", "позиции", "import", "импорт", "paste", "маркиран", "маркирани", "excel"};
        #endregion 


        #region Constructors
        public PasteFromExcelHelpPage()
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
