/*
 * Three sub-programs, Estimating, Acting and Scheduling, numbered 0 to 2.
 */
namespace PECore
{
    public enum SubProgramType
    {
        Estimating,

        Acting,

        Scheduling,
    }
}
