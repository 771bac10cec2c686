/*
 * Maps unit spellings, Cyrillic or Latin and with or without dots, to a dimension and a default
 * number of decimals, after trimming and invariant lower-casing. Unlisted units get Unknown and 2
 * decimals. UnitName gives one canonical spelling per dimension, and DimensionOfField maps query
 * field names without any normalisation.
 */
using System;
using System.Globalization;

namespace EldaDor
{
    public static class EstimateUnits
    {
        public static int DefaultDecimals(string unit)
        {
            // Counts and kilograms round to 0 decimals, tonnes to 3, and everything else, metres
            // included, to 2. For example, " КГ " normalises to "кг" and gives 0.
            switch (Normalize(unit))
            {
                case "бр": case "кг": case "kg": case "бр.": case "кг.": case "брой": return 0;
                case "т.": case "t": case "т": return 3;
                default: return 2;
            }
        }

        public static QuantityDimension DimensionOf(string unit)
        {
            // Superscript and plain forms match alike: "м2" and "м²" both give Area.
            switch (Normalize(unit))
            {
                case "кв.м": case "кв.м.": case "кв. м": case "м2": case "m2": case "м²": case "m²": return QuantityDimension.Area;
                case "куб.м": case "м3": case "m3": case "м³": case "m³": case "куб.м.": case "куб. м": return QuantityDimension.Volume;
                case "м.л.": case "л.м.": case "м.": case "мл": case "м.л": case "л.м": case "m": case "м": return QuantityDimension.Length;
                case "брой": case "бр": case "бр.": return QuantityDimension.Count;
                case "т.": case "кг": case "kg": case "кг.": case "t": case "т": return QuantityDimension.Mass;
                default: return QuantityDimension.Unknown;
            }
        }

        public static string UnitName(QuantityDimension dimension)
        {
            // Each name maps back through DimensionOf to its own dimension; "м" gives Length and
            // "кг" gives Mass. Unknown gives an empty string.
            switch (dimension)
            {
                case QuantityDimension.Length: return "м";
                case QuantityDimension.Area: return "кв.м";
                case QuantityDimension.Volume: return "куб.м";
                case QuantityDimension.Count: return "бр";
                case QuantityDimension.Mass: return "кг";
                default: return string.Empty;
            }
        }

        public static QuantityDimension DimensionOfField(string field)
        {
            // Matching is exact and case-sensitive, so "площ" gives Unknown.
            switch (field)
            {
                case "ПЛОЩ": case "ОБРАМЧВАНЕ": return QuantityDimension.Area;
                case "ОБЕМ": return QuantityDimension.Volume;
                case "ДЪЛЖИНА": case "ПЕРИМЕТЪР": return QuantityDimension.Length;
                case "БРОЙ": case "ПРЪТИ": case "ЕЛЕМЕНТИ": return QuantityDimension.Count;
                case "ТЕГЛО": return QuantityDimension.Mass;
                default: return QuantityDimension.Unknown;
            }
        }

        private static string Normalize(string unit)
        {
            // Null becomes empty, which falls to the default branch in every switch.
            return (unit ?? string.Empty).Trim().ToLower(CultureInfo.InvariantCulture);
        }
    }
}
