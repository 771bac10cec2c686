/*
 * Immutable event data that holds a dialog's nullable result and a prompt result string; both are
 * fixed at construction because their setters are private.
 */
using System;

namespace PETheme.Controls
{
    /// <summary>
    /// Arguments of a dialog window's <c>Closed</c> event.
    /// </summary>
    public class WindowClosedEventArgs : EventArgs
    {
        public WindowClosedEventArgs(bool? dialogResult, string promptResult)
        {
            DialogResult = dialogResult;
            PromptResult = promptResult;
        }

        public bool? DialogResult { get; private set; }

        public string PromptResult { get; private set; }
    }
}
