/*
 * Turns script values into display text. Null becomes empty, doubles go through Number, booleans
 * become two fixed words, and everything else goes through ValueOps.ToText, all in
 * ValueOps.Culture.
 */
using System;
using System.Globalization;

namespace SysaRioView;

internal static class ScriptFormat
{
    public static string Cell(object? value)
    {
        if (value == null) return string.Empty;
        if (value is double d) return Number(d);
        if (value is bool b) return b ? "да" : "не";
        return SysaRio.ValueOps.ToText(value);
    }

    public static string Number(double value)
    {
        // NaN and infinities display as empty text.
        if (double.IsNaN(value) || double.IsInfinity(value)) return string.Empty;
        return value.ToString("#,##0.##", SysaRio.ValueOps.Culture);
    }

    public static string Axis(double value)
    {
        double abs = Math.Abs(value);
        // Large and zero values show no decimals, values from 1 to 100 show one decimal and values
        // below 1 show up to two.
        string format = abs >= 100 || abs == 0 ? "#,##0" : abs >= 1 ? "#,##0.#" : "0.##";
        return value.ToString(format, SysaRio.ValueOps.Culture);
    }

    public static bool IsNumber(object? value) => value is double;

    public static int Compare(object? left, object? right) => SysaRio.ValueOps.CompareForSort(left, right);

    public static CultureInfo Culture => SysaRio.ValueOps.Culture;
}
