/*
 * Holds the quantities computed for one steel profile and gives them as display text. Totals are
 * per-mark values multiplied by MarkCount, and a non-empty Problem blanks every text output.
 */
using System.Collections.Generic;
using System.Globalization;

namespace EldaDor
{
    // Computed steel quantities for one profile: section, grade, pieces, weight and surface.
    public sealed class SteelResult
    {
        public SteelResult()
        {
            Pieces = new List<double>();
            // Problem starts empty, so a new result has no problem until one is set.
            Problem = string.Empty;
        }

        public SteelSection Section { get; set; }

        public string Label
        {
            get { return Section != null ? Section.Label : string.Empty; }
        }

        public string FamilyName
        {
            // A family name is given only for a section that reports itself as known.
            get { return Section != null && Section.IsKnown ? Section.FamilyName : string.Empty; }
        }

        public string Grade { get; set; }
        public double Density { get; set; }
        public int MarkCount { get; set; }
        public List<double> Pieces { get; private set; }
        public double Length { get; set; }
        public double Area { get; set; }
        public int Count { get; set; }
        public double UnitMass { get; set; }
        public string UnitMassUnit { get; set; }
        public double WeightPerMark { get; set; }
        /// <summary>
        /// Recomputed on every read: WeightPerMark 12.5 with MarkCount 4 gives 50.
        /// </summary>
        public double Weight { get { return WeightPerMark * MarkCount; } }
        public double SurfacePerMark { get; set; }
        public double Surface { get { return SurfacePerMark * MarkCount; } }

        public double Thickness
        {
            get { return Section != null ? Section.Thickness : 0d; }
        }

        public string UnitMassText
        {
            get
            {
                return HasProblem
                    ? string.Empty
                    : string.Format(CultureInfo.CurrentCulture, "{0:0.###} {1}", UnitMass, UnitMassUnit);
            }
        }

        public string WeightText
        {
            get { return HasProblem ? string.Empty : Weight.ToString("N2", CultureInfo.CurrentCulture); }
        }

        public string SurfaceText
        {
            get
            {
                // A zero or negative surface is shown blank, while a zero weight is still shown as
                // a formatted number.
                if (HasProblem || Surface <= 0d)
                {
                    return string.Empty;
                }

                return Surface.ToString("N2", CultureInfo.CurrentCulture);
            }
        }

        public string Problem { get; set; }
        public bool HasProblem { get { return Problem.Length > 0; } }
    }
}
