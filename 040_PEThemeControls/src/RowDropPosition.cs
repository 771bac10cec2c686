/*
 * Where dropped rows land relative to the target row: before it, inside it as children, or after
 * it.
 */
namespace PETheme.Controls
{
    public enum RowDropPosition
    {
        Before,
        Inside,
        After
    }
}
