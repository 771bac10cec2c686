/*
 * Add, Edit or None, with explicit values 0, 1 and 2, so Add is the default.
 */
namespace PECore
{
    public enum DialogModeType
    {
        Add = 0,
        Edit = 1,
        None = 2,
    }
}
