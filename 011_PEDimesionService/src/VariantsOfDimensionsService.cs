/*
 * Fills a caller-supplied dictionary with the many ways a unit may be written, grouped by standard
 * code. Each call hands AddDimensionVariant one code followed by every spelling that should
 * resolve to it. AddVariantsOfDimensionsServices is the only public entry, and it runs the eight
 * private group fillers in a fixed order, so AddDimensionVariant sees the groups in that order.
 * Each capitalisation, trailing dot or comma, plural form, Latin look-alike, superscript digit and
 * multiplied unit is written out as its own string.
 */
using System.Collections.Generic;

namespace PEDimesionService
{
    internal static class VariantsOfDimensionsService
    {
        /// <summary>
        /// Works in place on the dictionary it extends and returns nothing. The group methods
        /// follow the order of the DimensionType members, from Unknown to Volume.
        /// </summary>
        public static void AddVariantsOfDimensionsServices(this Dictionary<string, string> variantsForDimensions)
        {
            variantsForDimensions.AddVariantsForUnknownDimensions();
            variantsForDimensions.AddVariantsForUnitsDimensions();
            // This call and the next use static syntax because these two methods take the
            // dictionary as a plain parameter without this; the effect is the same as the
            // extension calls around them.
            AddVariantsForTimeDimensions(variantsForDimensions);
            AddVariantsForMachineTimeDimensions(variantsForDimensions);
            variantsForDimensions.AddVariantsForWeidthDimensions();
            variantsForDimensions.AddVariantsForLenghtDimensions();
            variantsForDimensions.AddVariantsForAreaDimensions();
            variantsForDimensions.AddVariantsForVolumeDimensions();
        }

        private static void AddVariantsForUnknownDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // Besides the Cyrillic forms with a trailing dot or comma, l accepts the written-out
            // words in three capitalisations and the Latin capital L.
            variantsOfDimensions.AddDimensionVariant("l", "л", "л.", "л,", "Л", "Л.", "Л,", "литър", "Литър", "ЛИТЪР", "литра", "Литра", "ЛИТРА", "L");
            variantsOfDimensions.AddDimensionVariant("kt", "компл.", "Компл.", "КОМПЛ.", "компл", "Компл", "КОМПЛ", "к-кт", "К-кт", "К-КТ", "к-т", "К-Т");
            variantsOfDimensions.AddDimensionVariant("course", "курс", "Курс", "КУРС", "курса", "Курса", "КУРСА");
            // tkm and kWh have only one or two spellings each, so any other way of writing them is
            // not in this table.
            variantsOfDimensions.AddDimensionVariant("tkm", "т/км", "т.км.");
            variantsOfDimensions.AddDimensionVariant("percent","%", "Пр", "Пр.", "пр.", "пр");
            variantsOfDimensions.AddDimensionVariant("kWh", "квтч");
            variantsOfDimensions.AddDimensionVariant("lv", "лева", "Лева", "лв", "лв.", "ЛВ.", "ЛВ", "Лв", "Лв.");
        }

        private static void AddVariantsForUnitsDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // Covers dot and comma endings and the singular and plural words in three
            // capitalisations; for example "Бр," and "БРОЯ" both map to br.
            variantsOfDimensions.AddDimensionVariant("br", "бр", "бр.", "бр,", "Бр", "Бр.", "Бр,", "БР", "БР.", "БР,", "брой", "Брой", "БРОЙ", "броя", "Броя", "БРОЯ");
            // Multiplied counts always carry a space after the number: "10 бр." is listed for
            // 10br, but "10бр" is not.
            variantsOfDimensions.AddDimensionVariant("10br", "10 бр", "10 бр.", "10 бр,", "10 Бр", "10 Бр.", "10 Бр,", "10 БР", "10 БР.", "10 БР,", "10 броя", "10 Броя", "10 БРОЯ");
            variantsOfDimensions.AddDimensionVariant("100br", "100 бр", "100 бр.", "100 бр,", "100 Бр", "100 Бр.", "100 Бр,", "100 БР", "100 БР.", "100 БР,", "100 броя", "100 Броя", "100 БРОЯ");
            variantsOfDimensions.AddDimensionVariant("1000br", "1000 бр", "1000 бр.", "1000 бр,", "1000 Бр", "1000 Бр.", "1000 Бр,", "1000 БР", "1000 БР.", "1000 БР,", "1000 броя", "1000 Броя", "1000 БРОЯ");
        }

        private static void AddVariantsForTimeDimensions(Dictionary<string, string> variantsOfDimensions)
        {
            // Each time code lists the same ten patterns (joined letters, dots, one or two
            // trailing dots, commas) in lower and upper case, so "Ч,Д," and "чд" both reach wd.
            variantsOfDimensions.AddDimensionVariant("wd", "чд", "ч.д.", "ч.д", "ч,д,", "ч,д", "ЧД", "Ч.Д.", "Ч.Д", "Ч,Д,", "Ч,Д");
            variantsOfDimensions.AddDimensionVariant("wh", "ч", "ч.", "ч,", "Ч", "Ч.", "Ч,", "чч", "ч.ч.", "ч.ч", "ч,ч,", "ч,ч", "ЧЧ", "Ч.Ч.", "Ч.Ч", "Ч,Ч,", "Ч,Ч");
            variantsOfDimensions.AddDimensionVariant("ww", "чс", "ч.с.", "ч.с", "ч,с,", "ч,с", "ЧС", "Ч.С.", "Ч.С", "Ч,С,", "Ч,С");
            variantsOfDimensions.AddDimensionVariant("wm", "чм", "ч.м.", "ч.м", "ч,м,", "ч,м", "ЧМ", "Ч.М.", "Ч.М", "Ч,М,", "Ч,М");
        }

        private static void AddVariantsForMachineTimeDimensions(Dictionary<string, string> variantsOfDimensions)
        {
            // Machine-time spellings mix dot and comma separators in all four combinations, so
            // "м.мес," and "м,мес." both give mmonth.
            variantsOfDimensions.AddDimensionVariant("mmonth", "м.мес.", "м,мес,", "м.мес,", "м,мес.", "М.мес", "М.Мес.", "М.МЕС.", "М,МЕС,", "М.МЕС,", "М,МЕС.");
            variantsOfDimensions.AddDimensionVariant("mweek", "м.сед.", "м,сед,", "м.сед,", "м,сед.", "М.сед", "М.Сед.", "М.СЕД.", "М,СЕД,", "М.СЕД,", "М,СЕД.");
            variantsOfDimensions.AddDimensionVariant("msm", "мсм", "м.см.", "м.см", "м,см", "м,см,", "МСМ", "М.СМ.", "М.СМ", "М,СМ", "М,СМ,");
            // mh accepts both the one-letter and the three-letter ending, so "М.Ч." and "м.час."
            // reach the same code.
            variantsOfDimensions.AddDimensionVariant("mh", "м.ч.", "м,ч,", "м.ч,", "м,ч.", "М.ч", "м.час.", "м,час,", "м.час,", "м,час.", "М.час", "М.Час.", "М.Ч.", "М,Ч,", "М.Ч,", "М,Ч.", "М.ЧАС.", "М,ЧАС,", "М.ЧАС,", "М,ЧАС.");
            variantsOfDimensions.AddDimensionVariant("mmin", "м.мин.", "м,мин,", "м.мин,", "м,мин.", "М.мин", "М.Мин.", "М.МИН.", "М,МИН,", "М.МИН,", "М,МИН.");
        }

        private static void AddVariantsForWeidthDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // kg also takes forms led by the digit 1, such as "1 кг", and Latin KG forms; 100kg on
            // the line below is a separate code.
            variantsOfDimensions.AddDimensionVariant("kg", "кг", "кг.", "кг,", "КГ", "КГ.", "КГ,", "1кг", "1 кг", "KG", "kg.", "KG.");
            variantsOfDimensions.AddDimensionVariant("g", "г", "г.", "г,", "гр", "гр.", "гр,", "грам", "Грам", "ГРАМ", "грама", "Грама");
            variantsOfDimensions.AddDimensionVariant("100kg", "100кг", "100 кг", "100КГ", "100 КГ", "100 кг.");
            variantsOfDimensions.AddDimensionVariant("t", "т", "т.", "т,", "Т", "Т.", "Т,", "тон", "Тон", "ТОН", "тона", "Тона", "ТОНА", "T");
        }

        private static void AddVariantsForLenghtDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // The widest list. Besides м with a dot, a digit 1 or a superscript ¹, it takes
            // apostrophe, backtick and acute-accent marks and both orders of the two-letter
            // abbreviation ("л.м." and "м.л."). It also takes Latin m and M, and "М " and "м "
            // with a trailing space, which are different strings from "М" and "м".
            variantsOfDimensions.AddDimensionVariant("m", "м1", "м.", "м", "m'", "м'", "М.", "М", "л.м.", "л.м", "л,м", "л,м,", "Л.М.", "Л.М", "Л,М", "Л,М,", "м.л.", "м.л", "м,л", "м,л,", "М.Л.", "М.Л", "М,Л", "М,Л,", "m`", "м`", "лм", "м´", "m´", "М´", "M´", "m.", "M.", "M", "м¹", "М¹", "m¹", "M¹", "М ", "м ");
            // 10m and 100m repeat the base spellings with the factor and a space in front, add the
            // unspaced "10м1" and "100м1", and leave out the trailing-space forms.
            variantsOfDimensions.AddDimensionVariant("10m", "10 м1", "10м1", "10 м.", "10 м", "10 m'", "10 м'", "10 М.", "10 М", "10 л.м.", "10 л.м", "10 л,м", "10 л,м,", "10 Л.М.", "10 Л.М", "10 Л,М", "10 Л,М,", "10 m`", "10 м`", "10 лм", "10 м´", "10 m´", "10 М´", "10 M´", "10 m.", "10 M.", "10 M", "10 м¹", "10 М¹", "10 m¹", "10 M¹");
            variantsOfDimensions.AddDimensionVariant("100m", "100 м1", "100м1", "100 м.", "100 м", "100 m'", "100 м'", "100 М.", "100 М", "100 л.м.", "100 л.м", "100 л,м", "100 л,м,", "100 Л.М.", "100 Л.М", "100 Л,М", "100 Л,М,", "100 m`", "100 м`", "100 лм", "100 м´", "100 m´", "100 М´", "100 M´", "100 m.", "100 M.", "100 M", "100 м¹", "100 М¹", "100 m¹", "100 M¹", "100 м.л.", "100м.л.", "100м.л");

            variantsOfDimensions.AddDimensionVariant("mm", "мм", "мм.", "мм,", "ММ", "ММ.", "ММ,", "л.мм.", "Л.ММ.", "мм¹", "ММ¹", "mm¹", "MM¹");
            variantsOfDimensions.AddDimensionVariant("cm", "см", "см.", "см,", "СМ", "СМ.", "СМ,", "л.см.", "Л.СМ.", "см¹", "СМ¹", "cm¹", "CM¹");

            variantsOfDimensions.AddDimensionVariant("dm", "дм", "дм.", "дм,", "ДМ", "ДМ.", "ДМ,", "л.дм", "л.дм.", "дм¹", "ДМ¹", "dm¹", "DM¹");
            // km takes mixed-script spellings such as "kм" and "кm", and also counts of 1000
            // metres such as "1000 м" or "1000м1", so those resolve to km rather than to a metre
            // code.
            variantsOfDimensions.AddDimensionVariant("km", "км", "КМ.", "kм", "кm", "Kм", "км,", "КМ,", "к.м.", "к,м", "к,м,", "км.", "к.м", "1000м", "1000 м", "1000 м.л.", "1000м.л.", "1000 м1", "1000м1");
        }

        private static void AddVariantsForAreaDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // m2 accepts the "кв.м." abbreviation and the superscript ² as well as the digit 2,
            // plus forms led by 1 such as "1кв.м".
            variantsOfDimensions.AddDimensionVariant("m2", "м2", "м2.", "М2", "М2.", "кв.м.", "кв.м", "КВ.М.", "КВ.М", "кв,м,", "кв,м", "КВ,М,", "КВ,М", "m2.", "M2", "M2.", "M2,", "м²", "М²", "m²", "M²", "1 кв.м.", "1 кв.м", "1кв.м.", "1кв.м");
            variantsOfDimensions.AddDimensionVariant("10m2", "10 м2", "10 м2.", "10 М2", "10 М2.", "10 кв.м.", "10 кв.м", "10 КВ.М.", "10 КВ.М", "10 кв,м,", "10 кв,м", "10 КВ,М,", "10 КВ,М", "10 m2.", "10 M2", "10 M2.", "10 M2,", "10 м²", "10 М²", "10 m²", "10 M²", "10 м.кв.", "10 м.кв", "10м.кв.", "10м.кв");
            variantsOfDimensions.AddDimensionVariant("100m2","100 м2", "100 м2.", "100 М2", "100 М2.", "100 кв.м.", "100 кв.м", "100 КВ.М.", "100 КВ.М", "100 кв,м,", "100 кв,м", "100 КВ,М,", "100 КВ,М", "100 m2.", "100 M2", "100 M2.", "100 M2,", "100 м²", "100 М²", "100 m²", "100 M²", "100 м.кв.", "100 м.кв", "100м.кв.", "100м.кв");

            variantsOfDimensions.AddDimensionVariant("mm2", "мм2", "мм2.", "ММ2", "ММ2.", "кв.мм.", "кв.мм", "КВ.ММ.", "КВ.ММ", "кв,мм,", "кв,мм", "КВ,ММ,", "КВ,ММ", "mm2.", "MM2", "MM2.", "MM2,", "мм²", "ММ²", "mm²", "MM²");
            variantsOfDimensions.AddDimensionVariant("cm2", "см2", "см2.", "СМ2", "СМ2.", "кв.см.", "кв.см", "КВ.СМ.", "КВ.СМ", "кв,см,", "кв,см", "КВ,СМ,", "КВ,СМ", "cm2.", "CM2", "CM2.", "CM2,", "см²", "СМ²", "cm²", "CM²");
            // da also takes 1000 square metres written in digits ("1000 м2", "1000М2"), so those
            // map to da rather than to a multiple of m2.
            variantsOfDimensions.AddDimensionVariant("da", "дка", "дка.", "дка,", "ДКА", "ДКА.", "ДКА,", "д.ка.", "д,ка,", "Дка", "Дка.", "1000 м2", "1000м2", "1000 М2", "1000М2");
            variantsOfDimensions.AddDimensionVariant("ha", "хектара", "хта", "хт.а.", "хт.а", "хт,а,", "хт,а", "ХТА", "ХТ.А.", "ХТ.А", "ХТ,А,", "ХТ,А");
        }

        private static void AddVariantsForVolumeDimensions(this Dictionary<string, string> variantsOfDimensions)
        {
            // The volume lists follow the area pattern with "куб" abbreviations and the
            // superscript ³; the multiplied codes also accept the unspaced form, such as "10м3"
            // for 10m3.
            variantsOfDimensions.AddDimensionVariant("m3", "м3", "м3.", "М3", "М3.", "куб.м.", "куб.м", "куб,м,", "куб,м", "КУБ.М.", "КУБ.М", "КУБ,М,", "КУБ,М", "m3.", "M3", "M3.", "M3,", "м³", "М³", "m³", "M³");
            variantsOfDimensions.AddDimensionVariant("10m3", "10 м3", "10 м3.", "10 М3", "10 М3.", "10 куб.м.", "10 куб.м", "10 куб,м,", "10 куб,м", "10 КУБ.М.", "10 КУБ.М", "10 КУБ,М,", "10 КУБ,М", "10 m3.", "10 M3", "10 M3.", "10 M3,", "10 м³", "10 М³", "10 m³", "10 M³", "10м3");
            variantsOfDimensions.AddDimensionVariant("100m3", "100 м3", "100 м3.", "100 М3", "100 М3.", "100 куб.м.", "100 куб.м", "100 куб,м,", "100 куб,м", "100 КУБ.М.", "100 КУБ.М", "100 КУБ,М,", "100 КУБ,М", "100 m3.", "100 M3", "100 M3.", "100 M3,", "100 м³", "100 М³", "100 m³", "100 M³", "100м3");
            variantsOfDimensions.AddDimensionVariant("1000m3", "1000 м3", "1000 м3.", "1000 М3", "1000 М3.", "1000 куб.м.", "1000 куб.м", "1000 куб,м,", "1000 куб,м", "1000 КУБ.М.", "1000 КУБ.М", "1000 КУБ,М,", "1000 КУБ,М", "1000 m3.", "1000 M3", "1000 M3.", "1000 M3,", "1000 м³", "1000 М³", "1000 m³", "1000 M³", "1000м3");

            variantsOfDimensions.AddDimensionVariant("mm3", "мм3", "мм3.", "ММ3", "ММ3.", "куб.мм.", "куб.мм", "куб,мм,", "куб,мм", "КУБ.ММ.", "КУБ.ММ", "КУБ,ММ,", "КУБ,ММ", "mm3.", "MM3", "MM3.", "MM3,", "мм³", "ММ³", "mm³", "MM³");
            variantsOfDimensions.AddDimensionVariant("cm3", "см3", "см3.", "СМ3", "СМ3.", "куб.см.", "куб.см", "куб,см,", "куб,см", "КУБ.СМ.", "КУБ.СМ", "КУБ,СМ,", "КУБ,СМ", "cm3.", "CM3", "CM3.", "CM3,", "см³", "СМ³", "cm³", "CM³");
        }
    }
}
