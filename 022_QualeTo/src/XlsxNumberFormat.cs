/*
 * Reads and writes a range's number display format through its current format and ChangeFormat.
 */
using System;

namespace QualeTo;

public sealed class XlsxNumberFormat
{
    private readonly XlsxRange _range;

    internal XlsxNumberFormat(XlsxRange range)
    {
        _range = range;
    }

    public string Format
    {
        get
        {
            return _range.CurrentFormat.NumberFormat ?? "General";
        }
        set
        {
            // Null, empty, or "General" in any letter case is stored as null, and the getter
            // reports null as "General".
            var format = string.IsNullOrEmpty(value) || string.Equals(value, "General", StringComparison.OrdinalIgnoreCase)
                ? null
                : value;
            _range.ChangeFormat(item => item.NumberFormat = format);
        }
    }
}
