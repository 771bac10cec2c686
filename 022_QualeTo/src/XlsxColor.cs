/*
 * Wraps one read delegate and one write delegate over a single colour value. A colour can be set
 * from a System.Drawing Color, from ARGB parts, from an RGB string or from a palette index, and
 * read back as RGB or as an index.
 */
using System;
using System.Drawing;

namespace QualeTo;

public sealed class XlsxColor
{
    private readonly Func<XlsxColorValue> _get;
    private readonly Action<XlsxColorValue> _set;

    internal XlsxColor(Func<XlsxColorValue> get, Action<XlsxColorValue> set)
    {
        _get = get;
        _set = set;
    }

    public void SetColor(Color color)
    {
        _set(XlsxColorValue.FromArgb(color.A, color.R, color.G, color.B));
    }

    public void SetColor(int alpha, int red, int green, int blue)
    {
        _set(XlsxColorValue.FromArgb(alpha, red, green, blue));
    }

    public string Rgb
    {
        get
        {
            var color = _get();
            return color?.Rgb ?? string.Empty;
        }
        set => _set(XlsxColorValue.FromRgb(value));
    }

    public int Indexed
    {
        get
        {
            var color = _get();
            // A missing colour, or one with no index, reads as 0.
            return color is { Indexed: not null } ? color.Indexed.Value : 0;
        }
        set => _set(XlsxColorValue.FromIndex(value));
    }
}
