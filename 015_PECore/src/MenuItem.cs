/*
 * One entry of a drop-down menu that a view model lists: the text shown and the command it runs.
 */
using System.Windows.Input;

namespace PECore
{
    public class MenuItem
    {
        public string Name { get; set; }

        public ICommand Command { get; set; }
    }
}
