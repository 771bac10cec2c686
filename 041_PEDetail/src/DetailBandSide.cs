/*
 * Declares the three band sides: left, right and center.
 */
namespace PEDetail
{
    public enum DetailBandSide { Left, Right, Center }
}
