/*
 * Fills a dictionary with the fixed unit catalogue, keyed by code and added group by group. Within
 * each kind, K gives a unit's size in the kind's base unit, the one with K = 1 and Status Default,
 * so DimensionService.Convert needs only value * K(from) / K(to). Dictionary.Add throws
 * ArgumentException on a repeated code, so codes must be unique across all groups. Every code
 * added here must also appear as a variant target, or the DimensionService constructor's
 * validation throws.
 */
using System.Collections.Generic;

namespace PEDimesionService
{
    /// <summary>
    /// Клас съдържащ помощни методи за работа със стандартни дефиниции за дименсии.
    /// </summary>
    static class StandardDimensionService
    {
        /// <summary>
        /// Each call creates new DimensionModel objects, so catalogues built by different calls
        /// share no instances, and reference matches between them fail.
        /// </summary>
        public static void AddStandardDimension(this Dictionary<string, DimensionModel> dimensions)
        {
            // A duplicate code in any group makes Dictionary.Add throw partway through, leaving
            // the dictionary partly filled; the groups do not otherwise depend on each other.
            AddUnknown(dimensions);
            AddUnits(dimensions);
            AddTime(dimensions);
            AddMashineTime(dimensions);
            AddWeight(dimensions);
            AddLenght(dimensions);
            AddArea(dimensions);
            AddVolume(dimensions);
        }

        /// <summary>
        /// Codes that belong to no convertible kind: all have K = 1 and none is Default, so
        /// GetAvailableDimensions returns null and GetAvailableKeys throws for them, while Convert
        /// between any two of them returns the value unchanged.
        /// </summary>
        private static void AddUnknown(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("l", new DimensionModel()
            {
                Description = "Литър",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("kt", new DimensionModel()
            {
                Description = "Комплект",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("course", new DimensionModel()
            {
                Description = "Курс",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("tkm", new DimensionModel()
            {
                Description = "т/км",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("percent", new DimensionModel()
            {
                Description = "%",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            // Code lookups are case-sensitive, so callers must pass this mixed-case key exactly as
            // written.
            dimensions.Add("kWh", new DimensionModel()
            {
                Description = "kWh",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("lv", new DimensionModel()
            {
                Description = "Лева",
                K = 1,
                Type = DimensionType.Unknown,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Count kind with br as base: 3 100br to br is 3 * 100 / 1 = 300, and 2500 br to 1000br is
        /// 2500 * 1 / 1000 = 2.5.
        /// </summary>
        private static void AddUnits(Dictionary<string, DimensionModel> dimensions)
        {
            // Status Default marks the K = 1 base unit of its kind; each convertible kind below
            // has exactly one such unit.
            dimensions.Add("br", new DimensionModel()
            {
                Description = "Брой",
                K = 1,
                Type = DimensionType.Units,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("10br", new DimensionModel()
            {
                Description = "10 Броя",
                K = 10,
                Type = DimensionType.Units,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("100br", new DimensionModel()
            {
                Description = "100 Броя",
                K = 100,
                Type = DimensionType.Units,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("1000br", new DimensionModel()
            {
                Description = "1000 Броя",
                K = 1000,
                Type = DimensionType.Units,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Work-time kind with wh as base: wd is 8, ww is 40 and wm is 160 wh, so 2 wm to wd is 2 *
        /// 160 / 8 = 40, and 1 ww to wd is 40 / 8 = 5.
        /// </summary>
        private static void AddTime(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("wh", new DimensionModel()
            {
                Description = "Човеко Часове",
                K = 1,
                Type = DimensionType.WorkTime,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("wd", new DimensionModel()
            {
                Description = "Човеко Дни",
                K = 8,
                Type = DimensionType.WorkTime,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("ww", new DimensionModel()
            {
                Description = "Човеко Седмица",
                K = 40,
                Type = DimensionType.WorkTime,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("wm", new DimensionModel()
            {
                Description = "Човеко Месец",
                K = 160,
                Type = DimensionType.WorkTime,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Machine-time kind whose base is msm rather than an hourly unit, so mh and mmin get
        /// fractional K; mmonth is 20 msm and mweek is 5 msm, so 1 mmonth to mweek is 20 / 5 = 4.
        /// </summary>
        private static void AddMashineTime(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("mmonth", new DimensionModel()
            {
                Description = "Машиномесец",
                K = 20,
                Type = DimensionType.MashineTime,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("mweek", new DimensionModel()
            {
                Description = "Машиноседмица",
                K = 5,
                Type = DimensionType.MashineTime,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("msm", new DimensionModel()
            {
                Description = "Машиносмени",
                K = 1,
                Type = DimensionType.MashineTime,
                Status = DimensionStatusType.Default
            });
            // K = 0.125 makes one msm equal 8 mh: 16 mh to msm is 16 * 0.125 / 1 = 2, and 1 mweek
            // to mh is 5 / 0.125 = 40.
            dimensions.Add("mh", new DimensionModel()
            {
                Description = "Машиночас",
                K = 1d / 8d,
                Type = DimensionType.MashineTime,
                Status = DimensionStatusType.Standard
            });
            // K = 1/480, so 960 mmin to msm is 960 / 480 = 2, and 30 mmin to mh is (30 / 480) / (1
            // / 8) = 0.5; the result is a double and can carry tiny rounding in the last digits.
            dimensions.Add("mmin", new DimensionModel()
            {
                Description = "Машиноминути",
                K = 1d / (60d * 8d),
                Type = DimensionType.MashineTime,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Weight kind with kg as base: 1.5 t to 100kg is 1.5 * 1000 / 100 = 15, and 500 g to kg is
        /// 500 * 0.001 = 0.5.
        /// </summary>
        private static void AddWeight(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("kg", new DimensionModel()
            {
                Description = "Килограм",
                K = 1,
                Type = DimensionType.Weight,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("g", new DimensionModel()
            {
                Description = "Грам",
                K = 0.001,
                Type = DimensionType.Weight,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("100kg", new DimensionModel()
            {
                Description = "100 килограма",
                K = 100,
                Type = DimensionType.Weight,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("t", new DimensionModel()
            {
                Description = "Тон",
                K = 1000,
                Type = DimensionType.Weight,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Length kind with m as base: 250 cm to m is 250 * 0.01 = 2.5, and 2 km to 10m is 2 * 1000
        /// / 10 = 200; 0.01 and 0.1 are not exact in binary, so results can differ from decimal
        /// answers in the last digits.
        /// </summary>
        private static void AddLenght(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("m", new DimensionModel()
            {
                Description = "Метър",
                K = 1,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("mm", new DimensionModel()
            {
                Description = "Милиметър",
                K = 0.001,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("cm", new DimensionModel()
            {
                Description = "Сантиметър",
                K = 0.01,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("dm", new DimensionModel()
            {
                Description = "Дециметър",
                K = 0.1,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("10m", new DimensionModel()
            {
                Description = "10 метра",
                K = 10,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("100m", new DimensionModel()
            {
                Description = "100 метра",
                K = 100,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("km", new DimensionModel()
            {
                Description = "Километър",
                K = 1000,
                Type = DimensionType.Lenght,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Area kind with m2 as base; the cm2 and mm2 factors are the squares of the matching
        /// length factors, multiplied out in double when the catalogue is built.
        /// </summary>
        private static void AddArea(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("m2", new DimensionModel()
            {
                Description = "Квадратни метра",
                K = 1,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("10m2", new DimensionModel()
            {
                Description = "10 квадратни метра",
                K = 10,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("100m2", new DimensionModel()
            {
                Description = "100 квадратни метра",
                K = 100,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("cm2", new DimensionModel()
            {
                Description = "Квадратни сантиметра",
                K = 0.01 * 0.01,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
            // 0.001 * 0.001 = 1e-6, so 5000 mm2 to m2 is 5000 * 1e-6 = 0.005.
            dimensions.Add("mm2", new DimensionModel()
            {
                Description = "Квадратни милиметра",
                K = 0.001 * 0.001,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
            // 1000 m2 per da and 10000 per ha: 2 ha to da is 2 * 10000 / 1000 = 20, and 3 da to m2
            // is 3000.
            dimensions.Add("da", new DimensionModel()
            {
                Description = "Декар",
                K = 1000,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("ha", new DimensionModel()
            {
                Description = "Хектар",
                K = 10_000,
                Type = DimensionType.Area,
                Status = DimensionStatusType.Standard
            });
        }

        /// <summary>
        /// Volume kind with m3 as base; the larger units are plain multiples, and the small units
        /// carry factors far below 1, computed in double.
        /// </summary>
        private static void AddVolume(Dictionary<string, DimensionModel> dimensions)
        {
            dimensions.Add("m3", new DimensionModel()
            {
                Description = "Метри кубични",
                K = 1,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Default
            });
            dimensions.Add("10m3", new DimensionModel()
            {
                Description = "10 метра кубични",
                K = 10,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("100m3", new DimensionModel()
            {
                Description = "100 метра кубични",
                K = 100,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Standard
            });
            dimensions.Add("1000m3", new DimensionModel()
            {
                Description = "1000 метра кубични",
                K = 1000,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Standard
            });
            // 0.001 cubed is 1e-9, so 1e9 mm3 convert to exactly 1 m3 within double rounding.
            dimensions.Add("mm3", new DimensionModel()
            {
                Description = "Милиметра кубични",
                K = 0.001 * 0.001 * 0.001,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Standard
            });
            // 0.001 * 0.001 equals 1e-6 m3: 2500 cm3 to m3 is 2500 * 1e-6 = 0.0025, and 1 cm3 to
            // mm3 is 1e-6 / 1e-9 = 1000.
            dimensions.Add("cm3", new DimensionModel()
            {
                Description = "Сантиметри кубични",
                K = 0.001 * 0.001,
                Type = DimensionType.Volume,
                Status = DimensionStatusType.Standard
            });
        }
    }
}
