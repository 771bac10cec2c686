/*
 * Removes repeated lines from a StringBuilder's text and keeps the first occurrence of each line
 * in its original order. One method does this in place, the other returns a new string. Both split
 * on CRLF or LF, track the lines already seen in a HashSet, and rebuild the text with AppendLine,
 * so the output always uses Environment.NewLine and ends with a line break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PECore.Helpers
{
    public static class StringBuilderHelper
    {
        /// <summary>
        /// Премахва дублиращите се редове в StringBuilder, като запазва 
        /// първите срещания на редовете и заменя съдържанието
        /// </summary>
        public static void Recap(this StringBuilder sb)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb), "StringBuilder обектът не може да бъде null.");
            }

            // Земи текущия текст от StringBuilder
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Използвам HashSet за запазване на уникални редове
            var uniqueLines = new HashSet<string>();
            var resultBuilder = new StringBuilder();

            foreach (string line in lines)
            {
                // Добавяме реда само ако не е вече в уникалния списък
                if (uniqueLines.Add(line))
                {
                    // AppendLine puts back the break that Split removed, so every kept line,
                    // including the last, ends with Environment.NewLine.
                    resultBuilder.AppendLine(line);
                }
            }

            // Обновяваме StringBuilder с резултата
            sb.Clear();  // clearing the current content
            sb.Append(resultBuilder.ToString());  // appending the unique lines
        }

        /// <summary>
        /// Премахва дублиращите се редове в StringBuilder и връща резултата като низ.
        /// Първите срещания на редовете се запазват.
        /// </summary>
        /// <param name="sb">StringBuilder обектът, върху който ще работим.</param>
        /// <returns>Низ с уникални редове.</returns>
        /// <exception cref="ArgumentNullException">Ако StringBuilder обектът е null.</exception>
        public static string RecapToText(this StringBuilder sb)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb), "StringBuilder обектът не може да бъде null.");
            }

            // Земи текущия текст от StringBuilder
            string[] lines = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Използваме HashSet за запазване на уникални редове
            var uniqueLines = new HashSet<string>();
            var result = new StringBuilder();

            foreach (string line in lines)
            {
                // Добавяме реда само ако не е вече в уникалния списък
                if (uniqueLines.Add(line)) // Return false when NoT Add => double row
                {
                    result.AppendLine(line);
                }
            }

            // Връщаме резултата като string
            return result.ToString();
        }
    }
}
