/*
 * Joins a labour name and its grade with " - " and splits them apart again.
 */
using System;

namespace VelsaVo
{
    /// <summary>
    /// Наименованието на позиция от труда носи наименованието и разряда в
    /// един низ.
    /// </summary>
    public static class XdbNames
    {
        /// <summary>Разделител между наименованието и разряда.</summary>
        public const string GradeSeparator = " - ";

        /// <summary>Съставя наименованието на проста позиция от труда.</summary>
        public static string ComposeLabourName(string name, string grade)
        {
            return (name ?? string.Empty) + GradeSeparator + (grade ?? string.Empty);
        }

        /// <summary>Разбива наименованието, като не предполага, че има разряд.</summary>
        public static bool TrySplitLabourName(string labourName, out string name, out string grade)
        {
            name = labourName ?? string.Empty;
            grade = string.Empty;
            // The last separator is used, so "Concrete - mixed - 4" splits into "Concrete - mixed"
            // and grade "4". Without a separator the whole text stays the name, the grade is empty
            // and the result is false; null acts as an empty name.
            int cut = name.LastIndexOf(GradeSeparator, StringComparison.Ordinal);
            if (cut < 0) return false;

            grade = name.Substring(cut + GradeSeparator.Length);
            name = name.Substring(0, cut);
            return true;
        }
    }
}
