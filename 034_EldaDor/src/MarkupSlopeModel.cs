/*
 * Describes a slope as either a rise:run ratio or an angle, checks it against MaxAngle and derives
 * the factor between drawn and sloping length. TryParse turns typed text into a checked instance,
 * and ToDisplayString formats it back. It has no change notification, so owners see a change only
 * when the whole instance is replaced.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace EldaDor;

/// <summary>
/// Material slope of a linear markup, given as a ratio or an angle.
/// <see cref="Factor"/> turns a drawn length into the sloping length.
/// </summary>
public class MarkupSlopeModel
{
    #region Constants

    /// <summary>
    /// Steepest valid slope in degrees; beyond it <see cref="Factor"/> keeps the drawn length.
    /// </summary>
    public const double MaxAngle = 89.0;

    #endregion

    #region Properties

    [XmlAttribute]
    public SlopeKind Kind { get; set; }

    [XmlAttribute]
    public double Rise { get; set; }

    [XmlAttribute]
    public double Run { get; set; }

    [XmlAttribute]
    public double Angle { get; set; }

    [XmlIgnore]
    public bool IsValid =>
        Kind == SlopeKind.Angle
            ? Angle >= 0 && Angle <= MaxAngle
            : Run > 0 && Rise >= 0 && Degrees <= MaxAngle;

    [XmlIgnore]
    public double Degrees
    {
        get
        {
            if (Kind == SlopeKind.Angle)
                return Angle;

            if (!(Run > 0))
                return 0;

            return Math.Atan(Rise / Run) * 180.0 / Math.PI;
        }
    }

    [XmlIgnore]
    public double Factor
    {
        get
        {
            if (!IsValid)
                return 1;

            if (Kind == SlopeKind.Ratio)
            {
                // A ratio of 1:2 gives sqrt(1 + 0.25) ≈ 1.118; an angle of 60° gives 1 / cos 60° =
                // 2.
                double ratio = Rise / Run;
                return Math.Sqrt(1 + ratio * ratio);
            }

            return 1 / Math.Cos(Angle * Math.PI / 180.0);
        }
    }

    #endregion

    #region Methods

    public static MarkupSlopeModel FromRatio(double rise, double run) =>
        new()
        {
            Kind = SlopeKind.Ratio,
            Rise = rise,
            Run = run
        };

    public static MarkupSlopeModel FromAngle(double degrees) =>
        new()
        {
            Kind = SlopeKind.Angle,
            Angle = degrees
        };

    public MarkupSlopeModel Clone() =>
        new()
        {
            Kind = Kind,
            Rise = Rise,
            Run = Run,
            Angle = Angle
        };

    public string ToDisplayString(CultureInfo culture)
    {
        // A null culture falls back to the current culture. Angles show up to two decimals and a
        // degree sign, ratios up to three decimals per part, a form TryParse reads back.
        culture ??= CultureInfo.CurrentCulture;
        if (Kind == SlopeKind.Angle)
            return Angle.ToString("0.##", culture) + "°";

        return Rise.ToString("0.###", culture) + ":" + Run.ToString("0.###", culture);
    }

    public override string ToString() => ToDisplayString(CultureInfo.CurrentCulture);

    public static bool TryParse(string text, SlopeKind numberKind, out MarkupSlopeModel? slope)
    {
        slope = null;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        // Spaces are removed everywhere, so 1 : 2 reads as 1:2. A separator at position 0 is not
        // treated as a ratio, so :2 falls through and fails as a number.
        string compact = text.Trim().Replace(" ", string.Empty);
        int separator = compact.IndexOfAny([':', '/']);
        if (separator > 0)
        {
            if (!TryNumber(compact.Substring(0, separator), out double rise)
                || !TryNumber(compact.Substring(separator + 1), out double run))
                return false;

            slope = FromRatio(rise, run);
        }
        else if (compact.EndsWith("%", StringComparison.Ordinal))
        {
            if (!TryNumber(compact.TrimEnd('%'), out double percent))
                return false;

            // A percentage becomes a ratio over 100: 25% is 25:100, giving a factor of about
            // 1.031.
            slope = FromRatio(percent, 100);
        }
        else if (compact.EndsWith("°", StringComparison.Ordinal))
        {
            if (!TryNumber(compact.TrimEnd('°'), out double degrees))
                return false;

            slope = FromAngle(degrees);
        }
        else
        {
            if (!TryNumber(compact, out double number))
                return false;

            // A bare number follows numberKind: degrees for Angle, percent for Ratio.
            slope = numberKind == SlopeKind.Angle ? FromAngle(number) : FromRatio(number, 100);
        }

        if (slope.IsValid)
            return true;

        // Parsed but out-of-range slopes are discarded, so a true result always carries a valid
        // slope.
        slope = null;
        return false;
    }

    /// <summary>
    /// Current culture first, then invariant, so 1,5 and 1.5 both parse under a comma-decimal
    /// culture.
    /// </summary>
    private static bool TryNumber(string text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
        || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    #endregion
}
