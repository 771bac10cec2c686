/*
 * Two values, Clone and Row, with Clone as the zero default.
 */
namespace PECore
{
    public enum ExcelRowEnumType
    {
        Clone,
        Row
    }
}
