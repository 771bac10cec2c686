/*
 * Supplies the shared, frozen brushes and pens for the script editor: one brush per syntax
 * category, plus the caret-line, line-number, find-match and error/warning marks. For() and
 * IsStrong() are the only lookups by syntax kind; every other member is read directly.
 */
using System.Windows.Media;
using SysaRio;

namespace SysaRioView;

/// <summary>
/// Brushes of the source color -- one per `SyntaxKind` category --
/// plus the editor chrome around the caret.
///
/// Keywords, tables, fields, plugin handlers, literals and comments each read
/// differently at a glance, and anything that does not parse is the only red
/// in the editor.
///
/// Frozen and shared across every viewport instance.
/// </summary>
internal static class SyntaxColors
{
    /// <summary>
    /// Freezing makes the brush read-only, so one static instance can be handed to every viewport
    /// and to any thread without being copied. A frozen brush cannot have its colour changed
    /// afterwards.
    /// </summary>
    static Brush Frozen(System.Windows.Media.Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The pen is built on a frozen brush and then frozen itself; both steps are needed because a
    /// pen holding an unfrozen brush could not be shared the same way. Round joins keep underline
    /// corners from looking spiky.
    /// </summary>
    static Pen FrozenPen(System.Windows.Media.Color color, double thickness)
    {
        var pen = new Pen(Frozen(color), thickness) { LineJoin = PenLineJoin.Round };
        pen.Freeze();
        return pen;
    }

    static readonly Brush KeywordBrush = Frozen(System.Windows.Media.Color.FromRgb(0x2B, 0x57, 0x97));
    static readonly Brush TableBrush = Frozen(System.Windows.Media.Color.FromRgb(0x0F, 0x76, 0x6E));
    static readonly Brush FieldBrush = Frozen(System.Windows.Media.Color.FromRgb(0x86, 0x19, 0x8F));
    static readonly Brush FunctionBrush = Frozen(System.Windows.Media.Color.FromRgb(0x9A, 0x34, 0x12));
    static readonly Brush NumberBrush = Frozen(System.Windows.Media.Color.FromRgb(0xB4, 0x53, 0x09));
    static readonly Brush TextBrush = Frozen(System.Windows.Media.Color.FromRgb(0x15, 0x80, 0x3D));
    static readonly Brush CommentBrush = Frozen(System.Windows.Media.Color.FromRgb(0x8A, 0x94, 0xA6));
    static readonly Brush ColumnBrush = Frozen(System.Windows.Media.Color.FromRgb(0x0E, 0x74, 0x90));
    static readonly Brush ErrorBrush = Frozen(System.Windows.Media.Color.FromRgb(0xC4, 0x2B, 0x1C));

    /// <summary>
    /// Ink is the plain text colour, and For() falls back to it for any kind not listed there.
    /// </summary>
    public static readonly Brush Ink = Frozen(System.Windows.Media.Color.FromRgb(0x1C, 0x24, 0x33));

    /// <summary>
    /// Line numbers, the caret line's number, the current line's wash, and a
    /// current find match.
    /// </summary>
    public static readonly Brush LineNumber = Frozen(System.Windows.Media.Color.FromRgb(0xA3, 0xAC, 0xBA));
    public static readonly Brush CurrentLineNumber = Frozen(System.Windows.Media.Color.FromRgb(0x1C, 0x24, 0x33));
    /// <summary>
    /// An alpha of 0x80 keeps the current-line wash half transparent, so text and other marks drawn
    /// over it stay readable.
    /// </summary>
    public static readonly Brush CurrentLine = Frozen(System.Windows.Media.Color.FromArgb(0x80, 0xEA, 0xF0, 0xF8));
    public static readonly Brush FindMatch = Frozen(System.Windows.Media.Color.FromArgb(0x90, 0xFF, 0xE0, 0x82));

    /// Error and warning marks: a faint row wash for the offending line, the
    /// underline pens, and the stronger markers for the line-number gutter.
    public static readonly Brush ErrorLine = Frozen(System.Windows.Media.Color.FromArgb(0x30, 0xC4, 0x2B, 0x1C));
    /// <summary>
    /// Both underline pens are 1.2 units thick. The error pen uses the same RGB as ErrorBrush and
    /// ErrorMarker, so all error marks match.
    /// </summary>
    public static readonly Pen ErrorPen = FrozenPen(System.Windows.Media.Color.FromRgb(0xC4, 0x2B, 0x1C), 1.2);
    public static readonly Pen WarningPen = FrozenPen(System.Windows.Media.Color.FromRgb(0xA8, 0x6A, 0x12), 1.2);
    public static readonly Brush ErrorMarker = Frozen(System.Windows.Media.Color.FromRgb(0xC4, 0x2B, 0x1C));
    public static readonly Brush WarningMarker = Frozen(System.Windows.Media.Color.FromRgb(0xA8, 0x6A, 0x12));

    /// <summary>
    /// Any SyntaxKind value not named in the switch, including ones added later, is drawn in Ink
    /// rather than throwing.
    /// </summary>
    public static Brush For(SyntaxKind kind) => kind switch
    {
        SyntaxKind.Keyword => KeywordBrush,
        SyntaxKind.Table => TableBrush,
        SyntaxKind.Field => FieldBrush,
        SyntaxKind.Function => FunctionBrush,
        SyntaxKind.Number => NumberBrush,
        SyntaxKind.Text => TextBrush,
        SyntaxKind.Comment => CommentBrush,
        SyntaxKind.Column => ColumnBrush,
        SyntaxKind.Error => ErrorBrush,
        _ => Ink
    };

    /// Only keywords are drawn in the strong weight.
    public static bool IsStrong(SyntaxKind kind) => kind == SyntaxKind.Keyword;
}
