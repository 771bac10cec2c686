/*
 * Builds composite format strings that show a number with zero to four decimal places, with
 * MoneyStringFormat following the current MathHelper.RoundingIndex.
 */
using PECore;

namespace PESettings
{
    public class FloatingPointSettings
    {
        public string Decimal2StringFormat
        {
            get
            {
                return GetFloatingPointFormat(2);
            }
        }

        public string MoneyStringFormat
        {
            get
            {
                return GetFloatingPointFormat(MathHelper.RoundingIndex);
            }
        }

        public string Decimal4StringFormat
        {
            get
            {
                return GetFloatingPointFormat(4);
            }
        }

        public string GetFloatingPointFormat(int floatingPoint = 2)
        {
            // Values outside 0 to 4 fall back to the default of 2 decimal places.
            if (floatingPoint < 0 || floatingPoint > 4) return GetFloatingPointFormat();

            string floatingPointDescription = floatingPoint == 0 ? string.Empty : ".";
            if (floatingPoint > 0)
            {
                for (int i = 0; i < floatingPoint; i++)
                {
                    floatingPointDescription += "0";
                }
            }

            // Example: 2 gives "{0:# ### ##0.00}", and 0 gives "{0:# ### ##0}" with no point.
            return "{0:# ### ##0" + floatingPointDescription + "}";
        }
    }
}
