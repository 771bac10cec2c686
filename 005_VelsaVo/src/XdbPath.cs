/*
 * Builds and checks row addresses in a tree, where each address lists the row's zero-based
 * position at every level. Generate rebuilds all addresses from row depths alone, and IsConsistent
 * compares that result with the addresses stored in the rows.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelsaVo
{
    /// <summary>
    /// Адресът на един ред - например „4:2:1“ - е позицията му в дървото,
    /// ниво по ниво.
    /// </summary>
    public static class XdbPath
    {
        /// <summary>Разделителят между нивата на адреса.</summary>
        public const char Separator = ':';

        /// <summary>Броят нива на адреса; празният адрес е на първо ниво.</summary>
        public static int Depth(string path)
        {
            // For example "4:2:1" has depth 3 and "4" has depth 1.
            if (string.IsNullOrEmpty(path)) return 1;

            int depth = 1;
            foreach (char ch in path)
                if (ch == Separator) depth++;
            return depth;
        }

        /// <summary>Адресът минус последното му ниво; за корена - празното.</summary>
        public static string Parent(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int cut = path.LastIndexOf(Separator);
            // For example the parent of "4:2:1" is "4:2", and a single level such as "4" has the
            // empty parent.
            return cut < 0 ? string.Empty : path.Substring(0, cut);
        }

        /// <summary>Адресите са позиционни и се възстановяват от дълбочините.</summary>
        public static List<string> Generate(IList<int> depths)
        {
            List<string> result = new List<string>();
            List<int> stack = new List<int>();

            if (depths == null) return result;

            foreach (int rawDepth in depths)
            {
                // Depths below 1 count as 1. A depth greater than the current one opens exactly
                // one new level.
                int depth = rawDepth < 1 ? 1 : rawDepth;

                if (depth > stack.Count)
                {
                    stack.Add(0);
                }
                else
                {
                    // Returning to a level drops everything deeper and moves to the next sibling:
                    // depths 1, 2, 2, 1, 2 give "0", "0:0", "0:1", "1", "1:0".
                    stack.RemoveRange(depth, stack.Count - depth);
                    stack[depth - 1]++;
                }

                result.Add(Join(stack));
            }

            return result;
        }

        /// <summary>
        /// Проверява дали явните адреси на редовете съвпадат с изчислените от
        /// дълбочините им.
        /// </summary>
        public static bool IsConsistent(IList<XdbRow> rows)
        {
            if (rows == null) return true;

            List<int> depths = new List<int>();
            foreach (XdbRow row in rows) depths.Add(row.Depth);
            List<string> generated = Generate(depths);

            // Generate returns one address per depth, so its indexes line up with the rows. Null
            // rows count as consistent.
            for (int i = 0; i < rows.Count; i++)
                if (generated[i] != rows[i].Path) return false;

            return true;
        }

        private static string Join(List<int> indexes)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < indexes.Count; i++)
            {
                if (i > 0) line.Append(Separator);
                line.Append(indexes[i]);
            }
            return line.ToString();
        }
    }
}
