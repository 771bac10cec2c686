/*
 * Excel is 0 and Pdf is 1, numbered implicitly in declared order.
 */
namespace PECore
{
    public enum ExportFormat
    {
        Excel,
        Pdf
    }
}
