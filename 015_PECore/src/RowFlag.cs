/*
 * None, Red or Yellow row flag; None is the zero default.
 */
namespace PECore
{
    public enum RowFlag
    {
        None,

        Red,

        Yellow
    }
}
