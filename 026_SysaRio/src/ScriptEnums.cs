/*
 * The enumerations of the script language: token and colour kinds of the editor, operators,
 * input fields, messages and text elements of the result page, where a plugin comes from, file
 * kinds and conversions, and the line, alignment and fit words of the workbook functions.
 */
namespace SysaRio
{
    public enum TokenKind
    {
        Word, Number, Code, Text, NewLine, Comment, EndOfFile, Unknown,
        Plus, Minus, PlusAssign, MinusAssign, Star, Slash, Percent, Caret, Ampersand,
        Equal, NotEqual, Less, LessEqual, Greater, GreaterEqual,
        LeftParen, RightParen, LeftBracket, RightBracket, LeftBrace, RightBrace,
        Dot, Colon, Semicolon, TightComma
    }

    public enum SyntaxKind { Keyword, Table, Field, Function, Name, Number, Text, Comment, Column, Error }

    public enum UnaryOperator { Negate, Not }

    public enum WidgetKind { Choice, NumberField, TextField, Slider, CheckBox, Button, File, Folder }

    public enum MessageKind { Info, Success, Warning, Error }

    // ЗАГЛАВИЕ, ПОДЗАГЛАВИЕ, ПИШИ.
    public enum TextElementKind { Title, Subtitle, Write }

    public enum UiTextKind { Paragraph, Heading, SectionHeading }

    public enum PluginOrigin { Personal, Company, Samples }

    public enum ScriptFileKind { Unknown, Estimate, Quantities, Schedule, Database, Excel }

    public enum FileConversionOperation
    {
        EstimateFormat, EstimateExcel, EstimateQuantities, EstimateSchedule,
        QuantitiesEstimate, QuantitiesExcel, ExcelEstimate
    }

    // рамка: „тънка“, „средна“, „дебела“, „пунктир“…
    public enum ScriptLine { None, Thin, Medium, Thick, Dash, MediumDash, Dots, Double }

    public enum ScriptHorizontal { Left, Center, Right, Fill, Justify }

    public enum ScriptVertical { Top, Center, Bottom }

    // побери: „ширина“ или „страница“.
    public enum ScriptFit { None, Width, Both }
}
