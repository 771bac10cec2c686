/*
 * Serves the search with the help page for editing dimension definitions, the user-defined
 * spellings of units. It provides a multi-paragraph summary, four keywords and the page title.
 */
using System.Collections.Generic;

using System.Windows.Controls;

using PECore;
using PEHelp.Pages.EstimatingTab.ParametersAndSettings;
using PETheme;

namespace PEHelp.Pages.EstimatingTab.ParametersAndSettings
{
    public partial class ChangeDimensionsDefinitionsHelpPage : Page, ISearchable
    {
        public string ShortDescription
        {
            get
            {
                // The paragraphs list the two built-in definitions, upper- and lower-case
                // Cyrillic. The row and resource unifying pages refer back to this command by its
                // Bulgarian name.
                return "С тази команда ще можете да добавите или промените потребителските дефиниции за дименсии в програмта." +
                    "\r\n\r\n" +
                    "Именно от тях ще зависи начина на изписване на дименсиите при уеднаквяване или конвертиране.\r\n\r\n" +
                    "По подразбиране са въведени две дефиниции за дименсии:\r\n- Кирилица с главни букви\r\n- Кирилица с малки букви\r\n\r\n" +
                    "Освен да изберете между малки и големи букви за дименсиите вие можете да промените начина на изписване на някоя дименсията или да направите изцяло нова ваша дефиниция.";
            }
        }
        public List<string> Hints { get => hints; }
        private List<string> hints = new List<string>()
        {
            "дименсии","дименсия","стандартна","стандартни"
        };
        public ChangeDimensionsDefinitionsHelpPage()
        {
            InitializeComponent();
        }

        string ISearchable.Title => Title;
    }
}
