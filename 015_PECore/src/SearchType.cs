/*
 * Three search modes, AllText, And and Or, with AllText as the default.
 */
namespace PECore
{
    public enum SearchType
    {
        AllText,
        And,
        Or,
    }
}
