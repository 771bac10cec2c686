/*
 * The enumerations of cell formats, page setup and calculation. Border, alignment names reach the
 * file through the member name with its first letter lowered (Thin gives "thin", CenterContinuous
 * gives "centerContinuous") and come back through a case-insensitive parse, so the member names
 * are the SpreadsheetML names. Fill patterns and calculation modes are mapped by name in the writer
 * and the reader; a paper size is the file's paperSize number itself.
 */
namespace QualeTo
{
    /// <summary>Стил на линия от контура</summary>
    public enum XlsxBorderStyle
    {
        None = 0,
        Thin,
        Medium,
        Dashed,
        Dotted,
        Thick,
        Double,
        Hair,
        MediumDashed,
        DashDot,
        MediumDashDot,
        DashDotDot,
        MediumDashDotDot,
        SlantDashDot
    }

    /// <summary>Хоризонтално подравняване</summary>
    public enum XlsxHorizontalAlignment
    {
        General = 0,
        Left,
        Center,
        Right,
        Fill,
        Justify,
        CenterContinuous,
        Distributed
    }

    /// <summary>Вертикално подравняване</summary>
    public enum XlsxVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Justify,
        Distributed
    }

    /// <summary>Шарка на запълването</summary>
    public enum XlsxFillStyle
    {
        None = 0,
        Solid,
        Gray125,
        LightGray,
        MediumGray,
        DarkGray
    }

    /// <summary>Размер на хартията - числото paperSize от файла</summary>
    public enum XlsxPaperSize
    {
        Letter = 1,
        Legal = 5,
        A3 = 8,
        A4 = 9,
        A5 = 11
    }

    /// <summary>Ориентация на страницата; Default не се записва</summary>
    public enum XlsxOrientation
    {
        Default = 0,
        Portrait,
        Landscape
    }

    /// <summary>Режим на преизчисляване</summary>
    public enum XlsxCalcMode
    {
        Automatic = 0,
        AutomaticNoTable,
        Manual
    }
}
