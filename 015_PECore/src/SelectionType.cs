/*
 * All or Selected, with All as the zero default.
 */
namespace PECore
{
    public enum SelectionType
    {
        All,
        Selected
    }
}
