/*
 * Converts a resource's norm between its own unit and minutes. Labour norms whose unit text
 * contains "чч" convert at 60 minutes per unit, and machine norms whose unit contains "мсм"
 * convert at 8 × 60 minutes per unit. Both public methods first refresh a static, cleaned copy of
 * the dimension, which the private unit checks read. That refresh must come before RnIsInHours or
 * RnIsIn8Hours runs. Other units or resource types keep the norm as it is, or give zero minutes.
 */
using PECore;
using System;
using System.Linq;

namespace PECore.Helpers
{
    public static class ResourceQuantityToMinutesHelper
    {
        /// <summary>
        /// The last dimension seen and its cleaned form; both are static, so every caller shares
        /// them.
        /// </summary>
        private static string bufferDimension;

        private static string clearDimension;

        public static double ConvertFromMinutes(ResourceType type, string dimension, double rn, double minutes)
        {
            if (bufferDimension != dimension)
            {
                bufferDimension = dimension;
                // Dots, commas and spaces are removed and the text is lower-cased, so "Ч.Ч."
                // becomes "чч".
                clearDimension = bufferDimension.Replace(".", "").Replace(",", "").Replace(" ", "").ToLower();
            }

            switch (type)
            {
                case ResourceType.Work:
                    if (RnIsInHours(dimension, rn))
                    {
                        return RnFromMinutes(type, minutes);
                    }
                    else
                    {
                        // For any other unit the norm is returned unchanged and the minutes are
                        // ignored.
                        return rn;
                    }
                case ResourceType.Mechanization:
                    if (RnIsIn8Hours(dimension, rn))
                    {
                        return RnFromMinutes(type, minutes);
                    }
                    else
                    {
                        return rn;
                    }
                default:
                    return rn;
            }
        }

        public static double ConvetToMinutes(ResourceType type, string dimension, double rn)
        {
            if (bufferDimension != dimension)
            {
                bufferDimension = dimension;
                clearDimension = bufferDimension.Replace(".", "").Replace(",", "").Replace(" ", "").ToLower();
            }

            switch (type)
            {
                case ResourceType.Work:
                    if (RnIsInHours(dimension, rn))
                    {
                        return RnToMinutes(type, rn);
                    }
                    else
                    {
                        // A unit that converts at no known rate gives 0 minutes rather than a
                        // converted value.
                        return 0;
                    }
                case ResourceType.Mechanization:
                    if (RnIsIn8Hours(dimension, rn))
                    {
                        return RnToMinutes(type, rn);
                    }
                    else
                    {
                        return 0;
                    }
                default:
                    return 0;
            }
        }

        private static double RnFromMinutes(ResourceType type, double minutes)
        {
            switch (type)
            {
                case ResourceType.Work:
                    return minutes / 60;
                case ResourceType.Mechanization:
                    // 960 minutes give 960 / 8 / 60 = 2.
                    return minutes / 8 / 60;
                default:
                    return 0;
            }
        }

        private static double RnToMinutes(ResourceType type, double rn)
        {
            switch (type)
            {
                case ResourceType.Work:
                    // 2.5 gives 150 minutes.
                    return rn * 60;
                case ResourceType.Mechanization:
                    return rn * 8 * 60;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Neither argument is read; only the cached clearDimension decides, so a public method
        /// must have refreshed it first.
        /// </summary>
        private static bool RnIsIn8Hours(string dimension, double rn)
        {
            return clearDimension.Contains("мсм");
        }

        private static bool RnIsInHours(string dimension, double rn)
        {
            return clearDimension.Contains("чч");
        }
    }

}
