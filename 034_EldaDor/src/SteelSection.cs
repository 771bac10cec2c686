/*
 * Carries one resolved steel item: family data for grouping and sorting, mass, surface and
 * thickness per unit, per-piece values for fasteners, the catalog source, and any formula or
 * problem text. The density helpers rescale the stored masses for materials other than plain
 * steel.
 */
using System.Globalization;

namespace EldaDor
{
    public sealed class SteelSection
    {
        /// <summary>Какъв елемент е.</summary>
        public SteelItemKind Kind { get; set; }

        public SteelSection()
        {
            // Surface starts as NaN to mean unknown, and every string starts empty so callers can
            // test it without a null check.
            Surface = double.NaN;
            Label = string.Empty;
            Grade = string.Empty;
            Formula = string.Empty;
            Problem = string.Empty;
        }

        public string FamilyId { get; set; }

        public string FamilyName { get; set; }

        public int FamilyOrder { get; set; }

        public string Label { get; set; }

        /// <summary>Клас материал от маркировката: S235, S355J2, A2-80, 8.8. Празно, ако няма.</summary>
        public string Grade { get; set; }

        public double Area { get; set; }

        public double Mass { get; set; }

        public double Surface { get; set; }

        public double Thickness { get; set; }

        public double PieceMass { get; set; }

        public double PieceLength { get; set; }

        public SteelProfile Profile { get; set; }

        public SteelFastener Fastener { get; set; }

        /// <summary>
        /// True when the values come from a catalog profile or fastener rather than from a formula.
        /// </summary>
        public bool FromCatalog { get { return Profile != null || Fastener != null; } }

        public string Formula { get; set; }

        public string Problem { get; set; }

        public bool IsKnown { get { return Kind != SteelItemKind.Unknown; } }

        public double MassAt(double density)
        {
            // A zero, negative or NaN density returns the stored mass; otherwise the mass is
            // scaled from 7850, so a density of 7900 gives Mass·7900/7850.
            if (!(density > 0)) return Mass;
            return Mass * density / SteelCatalog.ReferenceDensity;
        }

        public double PieceMassAt(double density)
        {
            // Applies the same rule as MassAt to the per-piece mass.
            if (!(density > 0)) return PieceMass;
            return PieceMass * density / SteelCatalog.ReferenceDensity;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] G={2}", Label, FamilyId, Mass);
        }
    }
}
