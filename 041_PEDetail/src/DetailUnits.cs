/*
 * Declares the three measuring units: millimeters, centimeters and meters.
 */
namespace PEDetail
{
    public enum DetailUnits { Millimeters, Centimeters, Meters }
}
