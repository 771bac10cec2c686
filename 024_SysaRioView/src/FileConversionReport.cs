/*
 * Holds the counts from a file operation over a selection and renders them as one summary line
 * through Text.
 */
using System.Collections.Generic;

namespace SysaRioView
{
    /// <summary>Summary of a file operation over a selected set.</summary>
    public sealed class FileConversionReport
    {
        public int Done { get; set; }
        public int Failed { get; set; }
        public int Skipped { get; set; }
        /// <summary>
        /// The saved count is always shown, even at zero, with singular wording only for exactly
        /// one; failed and skipped parts are added only when above zero, e.g. 3, 1, 0 gives two
        /// parts joined by a middle dot.
        /// </summary>
        public string Text
        {
            get
            {
                var parts = new List<string>();
                parts.Add(Done == 1 ? "Записан е 1 файл" : "Записани са " + Done + " файла");
                if (Failed > 0) parts.Add(Failed + " с грешка");
                if (Skipped > 0) parts.Add(Skipped + " пропуснати");
                return string.Join(" · ", parts);
            }
        }
    }
}
