/*
 * Enumerations for an act form: the kinds of form lines, page items and table cell content, and
 * the colour intents text can take. It also holds one interface whose Measure method takes text, a
 * size and boldness and returns a double.
 */
namespace PEActs
{
    /// <summary>Kind of line in an act form.</summary>
    public enum ActFormLineKind
    {
        Right,
        Title,
        Center,
        Hint,
        Heading,
        Text,
        Table,
        Sketch,
        Signatures,
        Signature,
        PageBreak,
    }

    /// <summary>Kind of item placed on an act page.</summary>
    public enum ActItemKind
    {
        Text,
        Line,
        Frame,
        Sketch,
    }

    /// <summary>Cell content kind used by the act document rendering layer.</summary>
    public enum ActTableColumnKind
    {
        Number,
        Date,
        Field,
        TableCell,
    }

    /// <summary>Color intent of act text.</summary>
    public enum ActTextStyle
    {
        Normal,
        Value,
        Empty,
        Muted,
    }

    /// <summary>Text measuring service supplied by the platform drawing engine.</summary>
    public interface IActTextMeasurer
    {
        double Measure(string text, double size, bool bold);
    }
}
