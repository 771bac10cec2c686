/*
 * Describes one completion suggestion: its kind, the label shown in the list, the text that goes
 * into the script when it is picked, and a line explaining it. QueryCompletion builds these items
 * and returns them inside a CompletionResult, whose Apply inserts InsertText.
 */
using System.Linq;

namespace SysaRio
{
    // What it completes with.
    public enum CompletionKind
    {
        Keyword,    // ОТ, И, ЗАКРЪГЛИ…
        Function,       // a function, inserted with its opening bracket
        Field,          // ПЛОЩ, ВИСОЧИНА…
        Table,          // a table's name
        Subject,          // a marking's "ПРЕДМЕТ" value or a pattern of them
        Column,         // a name in brackets: [Етаж 1]
        RowCode,        // another row's code: РЕД 17
    }

    // One suggestion in the list - shown with its meaning and inserted with one click.
    public sealed class CompletionItem
    {
        public CompletionItem(CompletionKind kind, string label, string insertText, string detail)
        {
            Kind = kind;
            Label = label ?? string.Empty;
            // Label is assigned first, so a null insert text falls back to a label that is already
            // non-null, and InsertText is never null.
            InsertText = insertText ?? Label;    // may differ from the shown label: СУМА(…) → СУМА(
            Detail = detail ?? string.Empty;
        }

        public CompletionKind Kind { get; private set; }
        public string Label { get; private set; }
        public string InsertText { get; private set; }
        public string Detail { get; private set; }

        public override string ToString()
        { return Label; }
    }
}
