/*
 * Three button sizes; their underlying values are Small 0, Medium 1 and Large 2.
 */
namespace PETheme.Controls
{
    public enum ButtonSize
    {
        Small,
        Medium,
        Large
    }
}
