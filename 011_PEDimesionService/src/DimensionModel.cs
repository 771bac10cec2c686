/*
 * One unit's description, kind, status and K, its size in base units of its kind.
 */
namespace PEDimesionService
{
    public class DimensionModel
    {
        public string Description { get; set; }
        public DimensionType Type { get; set; }
        public DimensionStatusType Status { get; set; }
        public double K { get; set; }
    }
}
