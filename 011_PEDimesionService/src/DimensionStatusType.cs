/*
 * Three status values; Default is 0, so an unassigned value reads Default.
 */
namespace PEDimesionService
{
    public enum DimensionStatusType
    {
        Default = 0,
        Standard = 1,
        Undefined = 2,
    }
}
