/*
 * Registers one Cyrillic spelling per standard unit code on a caller-supplied dictionary by
 * handing each code and spelling pair to AddDimensionVariant. That method decides how the pair is
 * stored and how a repeat is handled. AddUserDimension covers five basic codes in lower case. The
 * two case methods make the same forty calls in the same order and differ only in letter case. The
 * methods share no state beyond the dictionary they extend, and VariantsOfDimensionsService
 * supplies the broader spelling lists for the same codes.
 */
using System.Collections.Generic;

namespace PEDimesionService
{
    /// <summary>
    /// All members are extension methods on the dictionary, and because the class is internal they
    /// can only be called inside this assembly.
    /// </summary>
    internal static class UserDimensionService
    {
        /// <summary>
        /// Passes lower-case spellings for br, kg, m, m2 and m3. AddCirilycLowerCaseDimensions
        /// passes the same five pairs again, so running both sends each of them to
        /// AddDimensionVariant twice.
        /// </summary>
        public static void AddUserDimension(this Dictionary<string, string> userDimensions)
        {
            userDimensions.AddDimensionVariant("br", "бр");
            userDimensions.AddDimensionVariant("kg", "кг");

            userDimensions.AddDimensionVariant("m", "м");

            userDimensions.AddDimensionVariant("m2", "м2");

            userDimensions.AddDimensionVariant("m3", "м3");
        }
        /// <summary>
        /// Passes one capital-letter spelling per code. The codes cm2, tkm, percent, kWh and lv,
        /// which VariantsOfDimensionsService handles, get no entry here.
        /// </summary>
        public static void AddCirilycUpperCaseDimensions(this Dictionary<string, string> userDimensions)
        {
            userDimensions.AddDimensionVariant("l", "Л");
            userDimensions.AddDimensionVariant("kt", "КТ");
            userDimensions.AddDimensionVariant("course", "КУРС");

            // A multiplied count puts the factor first with a space before the unit, so "10 БР" is
            // a different string from "БР" and maps to its own code, 10br.
            userDimensions.AddDimensionVariant("br", "БР");
            userDimensions.AddDimensionVariant("10br", "10 БР");
            userDimensions.AddDimensionVariant("100br", "100 БР");
            userDimensions.AddDimensionVariant("1000br", "1000 БР");

            // Time codes here take only the dotted capital form with a trailing dot; the undotted
            // and comma forms are listed in VariantsOfDimensionsService.
            userDimensions.AddDimensionVariant("wh", "Ч.Ч.");
            userDimensions.AddDimensionVariant("wd", "Ч.Д.");
            userDimensions.AddDimensionVariant("ww", "Ч.С.");
            userDimensions.AddDimensionVariant("wm", "Ч.М.");

            // The machine-time codes share the М. prefix and differ only in what follows it, for
            // example М.Ч. for mh against М.МИН. for mmin.
            userDimensions.AddDimensionVariant("mmonth", "М.МЕС.");
            userDimensions.AddDimensionVariant("mweek", "М.СЕД.");
            userDimensions.AddDimensionVariant("msm", "М.СМ.");
            userDimensions.AddDimensionVariant("mh", "М.Ч.");
            userDimensions.AddDimensionVariant("mmin", "М.МИН.");

            userDimensions.AddDimensionVariant("kg", "КГ");
            userDimensions.AddDimensionVariant("g", "Г");
            userDimensions.AddDimensionVariant("100kg", "100 КГ");
            userDimensions.AddDimensionVariant("t", "Т");

            userDimensions.AddDimensionVariant("m", "М");
            userDimensions.AddDimensionVariant("10m", "10 М");
            userDimensions.AddDimensionVariant("100m", "100 М");
            userDimensions.AddDimensionVariant("mm", "ММ");
            userDimensions.AddDimensionVariant("cm", "СМ");
            userDimensions.AddDimensionVariant("dm", "ДМ");
            userDimensions.AddDimensionVariant("km", "КМ");

            userDimensions.AddDimensionVariant("m2", "М2");
            userDimensions.AddDimensionVariant("10m2", "10 М2");
            userDimensions.AddDimensionVariant("100m2", "100М2");
            userDimensions.AddDimensionVariant("mm2", "ММ2");
            // The codes da and ha are letter abbreviations with no digit, unlike every other area
            // entry.
            userDimensions.AddDimensionVariant("da", "ДКА");
            userDimensions.AddDimensionVariant("ha", "ХТА");
            // 100m2 is passed a second time, now with a space between number and unit, so two
            // spellings reach that code.
            userDimensions.AddDimensionVariant("100m2", "100 М2");

            userDimensions.AddDimensionVariant("m3", "М3");
            userDimensions.AddDimensionVariant("10m3", "10 М3");
            userDimensions.AddDimensionVariant("100m3", "100 М3");
            userDimensions.AddDimensionVariant("1000m3", "1000 М3");
            userDimensions.AddDimensionVariant("mm3", "ММ3");
            userDimensions.AddDimensionVariant("cm3", "СМ3");
        }

        /// <summary>
        /// Same codes in the same order as AddCirilycUpperCaseDimensions, including the doubled
        /// 100m2 entry, with every Cyrillic letter in lower case.
        /// </summary>
        public static void AddCirilycLowerCaseDimensions(this Dictionary<string, string> userDimensions)
        {
            userDimensions.AddDimensionVariant("l", "л");
            userDimensions.AddDimensionVariant("kt", "кт");
            userDimensions.AddDimensionVariant("course", "курс");

            userDimensions.AddDimensionVariant("br", "бр");
            userDimensions.AddDimensionVariant("10br", "10 бр");
            userDimensions.AddDimensionVariant("100br", "100 бр");
            userDimensions.AddDimensionVariant("1000br", "1000 бр");

            userDimensions.AddDimensionVariant("wh", "ч.ч.");
            userDimensions.AddDimensionVariant("wd", "ч.д.");
            userDimensions.AddDimensionVariant("ww", "ч.с.");
            userDimensions.AddDimensionVariant("wm", "ч.м.");

            userDimensions.AddDimensionVariant("mmonth", "м.мес.");
            userDimensions.AddDimensionVariant("mweek", "м.сед.");
            userDimensions.AddDimensionVariant("msm", "м.см.");
            userDimensions.AddDimensionVariant("mh", "м.ч.");
            userDimensions.AddDimensionVariant("mmin", "м.мин.");

            userDimensions.AddDimensionVariant("kg", "кг");
            userDimensions.AddDimensionVariant("g", "г");
            userDimensions.AddDimensionVariant("100kg", "100 кг");
            userDimensions.AddDimensionVariant("t", "т");

            userDimensions.AddDimensionVariant("m", "м");
            userDimensions.AddDimensionVariant("10m", "10 м");
            userDimensions.AddDimensionVariant("100m", "100 м");
            userDimensions.AddDimensionVariant("mm", "мм");
            userDimensions.AddDimensionVariant("cm", "см");
            userDimensions.AddDimensionVariant("dm", "дм");
            userDimensions.AddDimensionVariant("km", "км");

            userDimensions.AddDimensionVariant("m2", "м2");
            userDimensions.AddDimensionVariant("10m2", "10 м2");
            userDimensions.AddDimensionVariant("100m2", "100м2");
            userDimensions.AddDimensionVariant("mm2", "мм2");
            userDimensions.AddDimensionVariant("da", "дка");
            userDimensions.AddDimensionVariant("ha", "хта");
            userDimensions.AddDimensionVariant("100m2", "100 м2");

            userDimensions.AddDimensionVariant("m3", "м3");
            userDimensions.AddDimensionVariant("10m3", "10 м3");
            userDimensions.AddDimensionVariant("100m3", "100 м3");
            userDimensions.AddDimensionVariant("1000m3", "1000 м3");
            userDimensions.AddDimensionVariant("mm3", "мм3");
            userDimensions.AddDimensionVariant("cm3", "см3");
        }
    }
}
