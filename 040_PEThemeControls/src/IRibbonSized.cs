/*
 * Implemented by controls that expose a read-only ButtonSize through Size.
 */
namespace PETheme.Controls
{
    public interface IRibbonSized
    {
        ButtonSize Size { get; }
    }

}
