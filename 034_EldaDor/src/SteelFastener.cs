/*
 * Holds one catalogue fastener row: its family, name, diameter, length and unit mass.
 */
namespace EldaDor
{
    /// <summary>A catalogue fastener (bolt, anchor, …) with its unit mass.</summary>
    public sealed class SteelFastener
    {
        public string FamilyId { get; set; }
        public string Name { get; set; }
        public double Diameter { get; set; }
        public double Length { get; set; }
        public double Mass { get; set; }
    }
}
