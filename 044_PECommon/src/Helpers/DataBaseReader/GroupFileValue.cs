/*
 * Two choices, Code and Name; an unset value of this enum is Code.
 */
namespace PECommon.Helpers.DataBaseReader
{
    public enum GroupFileValue
    {
        Code,
        Name,
    }
}
