/*
 * None, Warning and Error, whose values rise with severity from 0 to 2.
 */
namespace PECore
{
    public enum ExcelRowIndicatorType
    {
        None,
        Warning,
        Error
    }
}
