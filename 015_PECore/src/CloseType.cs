/*
 * Two outcomes, Accept and Cancle; Accept is 0, so it is the default.
 */
namespace PECore
{
    public enum CloseType
    {
        Accept,
        Cancle
    }
}
