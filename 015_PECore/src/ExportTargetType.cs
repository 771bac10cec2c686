/*
 * Excel is 0 while Pdf is set to 2, unlike ExportFormat.Pdf, which is 1.
 */
namespace PECore
{
    public enum ExportTargetType
    {
        Excel,
        Pdf = 2
    }
}
