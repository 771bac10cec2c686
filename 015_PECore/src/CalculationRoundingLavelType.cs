/*
 * Five rounding levels numbered explicitly from 1 to 5, so none of them is zero.
 */
namespace PECore
{
    public enum CalculationRoundingLavelType
    {
        Lavel1 = 1,

        Lavel2 = 2,

        Lavel3 = 3,

        Lavel4 = 4,

        Lavel5 = 5
    }
}
