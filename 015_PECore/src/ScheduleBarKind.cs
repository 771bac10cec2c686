/*
 * Four bar kinds, Normal, Critical, Custom and Summary; Normal is the default.
 */
namespace PECore
{
    public enum ScheduleBarKind
    {
        Normal,

        Critical,

        Custom,

        Summary
    }
}
