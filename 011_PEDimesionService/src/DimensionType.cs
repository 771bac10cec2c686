/*
 * Eight unit categories; Unknown is 0, so an unassigned DimensionType reads Unknown.
 */
namespace PEDimesionService
{
    public enum DimensionType
    {
        Unknown = 0,
        Units = 1,
        WorkTime = 2,
        MashineTime = 3,
        Weight = 4,
        Lenght = 5,
        Area = 6,
        Volume = 7
    }
}
