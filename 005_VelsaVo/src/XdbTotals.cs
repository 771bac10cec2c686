/*
 * Holds the computed sums of one analysis and compares them with the sums stored on its row.
 */
using System;

namespace VelsaVo
{
    /// <summary>Сумите на един анализ.</summary>
    public sealed class XdbTotals
    {
        /// <summary>Преките стойности за труд, материали, механизация и услуги.</summary>
        public double Work { get; set; }
        public double Materials { get; set; }
        public double Mechanization { get; set; }
        public double Services { get; set; }

        /// <summary>Допълнителните разходи по % доп.</summary>
        public double Additional { get; set; }

        /// <summary>Крайна цена - преките стойности и допълнителните разходи.</summary>
        public double Price { get; set; }

        /// <summary>Нормовреме на труда.</summary>
        public double LabourHours { get; set; }

        /// <summary>Съвпадат ли сумите с тези, записани в реда?</summary>
        public bool Matches(XdbRow row)
        {
            if (row == null) return false;
            // Money attributes must match within 0.005 and "Нвр" within 0.00005, half a unit of
            // the two and four decimals XdbCalculator rounds to. A missing or unparsable attribute
            // reads as 0, and a null row never matches.
            return Same(Work, row.GetNumber("Труд"), 0.005)
                && Same(Materials, row.GetNumber("Мат"), 0.005)
                && Same(Mechanization, row.GetNumber("Мех"), 0.005)
                && Same(Services, row.GetNumber("Усл"), 0.005)
                && Same(Additional, row.GetNumber("Доп"), 0.005)
                && Same(Price, row.GetNumber("Цена"), 0.005)
                && Same(LabourHours, row.GetNumber("Нвр"), 0.00005);
        }

        private static bool Same(double first, double second, double tolerance)
        {
            // The comparison is strict, so a difference of exactly the tolerance fails.
            return Math.Abs(first - second) < tolerance;
        }
    }
}
