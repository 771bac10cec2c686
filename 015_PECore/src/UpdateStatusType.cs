/*
 * Start and Finish markers, with Start as the zero default.
 */
namespace PECore
{
    public enum UpdateStatusType
    {
        Start,
        Finish
    }
}
