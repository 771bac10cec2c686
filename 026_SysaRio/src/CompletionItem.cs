/*
 * Describes one completion suggestion: its kind, the label shown in the list, the text that goes
 * into the script when it is picked, and a line explaining it. QueryCompletion builds these items
 * and returns them inside a CompletionResult, whose Apply inserts InsertText.
 */
using System.Linq;

namespace SysaRio
{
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
