/*
 * Four link kinds with implicit values 0 to 3, so an unset link defaults to FS.
 */
namespace PECore
{
    /// <summary>
    ///   The four ways one task can be tied to another. Finish-start is the normal
    ///   one: the successor cannot begin before the predecessor ends.
    /// </summary>
    public enum ScheduleLinkType
    {
        FS,
        SS,
        FF,
        SF
    }
}
