/*
 * Reads and writes one border side of a range's format, chosen by a side letter. Style reads the
 * line style from the range's current format and writes it through a callback passed to the
 * range's ChangeFormat. Color returns an XlsxColor whose getter and setter point at the same
 * side's colour, so each read or write goes back to the range at that moment.
 */
namespace QualeTo;

public sealed class XlsxBorderItem
{
    private readonly XlsxRange _range;
    /// <summary>
    /// Side letter: 'T', 'B' and 'L' pick top, bottom and left, and any other letter falls to the
    /// right border in every switch below.
    /// </summary>
    private readonly char _side;

    internal XlsxBorderItem(XlsxRange range, char side)
    {
        _range = range;
        _side = side;
    }

    public XlsxBorderStyle Style
    {
        get
        {
            var format = _range.CurrentFormat;
            return _side switch
            {
                'T' => format.TopBorder,
                'B' => format.BottomBorder,
                'L' => format.LeftBorder,
                _ => format.RightBorder
            };
        }
        set
        {
            var side = _side;
            _range.ChangeFormat(format =>
            {
                switch (side)
                {
                    case 'T': format.TopBorder = value; break;
                    case 'B': format.BottomBorder = value; break;
                    case 'L': format.LeftBorder = value; break;
                    default: format.RightBorder = value; break;
                }
            });
        }
    }

    public XlsxColor Color
    {
        get
        {
            var side = _side;
            var range = _range;
            // A new wrapper is built on each access and holds no colour of its own, so reading it
            // after a later change still shows the range's current value.
            return new XlsxColor(
                () =>
                {
                    var format = range.CurrentFormat;
                    return side switch
                    {
                        'T' => format.TopBorderColor,
                        'B' => format.BottomBorderColor,
                        'L' => format.LeftBorderColor,
                        _ => format.RightBorderColor
                    };
                },
                value =>
                {
                    range.ChangeFormat(format =>
                    {
                        switch (side)
                        {
                            case 'T': format.TopBorderColor = value; break;
                            case 'B': format.BottomBorderColor = value; break;
                            case 'L': format.LeftBorderColor = value; break;
                            default: format.RightBorderColor = value; break;
                        }
                    });
                });
        }
    }
}
