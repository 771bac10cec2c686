/*
 * Four duration sources, Proposed, Labor, Mechanization and Manual, with Proposed as zero.
 */
namespace PECore
{
    public enum DurationSourceType
    {
        Proposed,
        Labor,
        Mechanization,
        Manual
    }
}
