/*
 * Clone or Row, declared on one line, with Clone as zero.
 */
namespace PECore
{
    public enum RowType
    {
        Clone, Row
    }
}
