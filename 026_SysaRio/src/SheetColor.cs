/*
 * Reads a cell colour as a Bulgarian or English name, or as a #RRGGBB or #RGB code, and yields six
 * upper-case hex digits. TryParse turns the value into trimmed text, looks it up in Names and then
 * tries the hex forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SysaRio {
    /// <summary>
    /// Colours of the sheet: Bulgarian colour names, a few English HTML names,
    /// or a #RRGGBB / #RGB code.
    /// </summary>
    public static class SheetColor {
        /// <summary>
        /// Lookup ignores case under the current culture. Both gray and grey map to the same code.
        /// </summary>
        static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
            { "черно", "000000" }, { "бяло", "FFFFFF" }, { "сиво", "808080" }, { "светлосиво", "D9D9D9" }, { "тъмносиво", "404040" },
            { "червено", "FF0000" }, { "тъмночервено", "C00000" }, { "светлочервено", "FFC7CE" }, { "розово", "FF99CC" },
            { "оранжево", "FFC000" }, { "светлооранжево", "FCE4D6" }, { "жълто", "FFFF00" }, { "светложълто", "FFF2CC" },
            { "зелено", "00B050" }, { "светлозелено", "E2EFDA" }, { "тъмнозелено", "375623" }, { "синьо", "0070C0" },
            { "светлосиньо", "DDEBF7" }, { "тъмносиньо", "1F4E78" }, { "лилаво", "7030A0" }, { "кафяво", "843C0C" },
            { "black", "000000" }, { "white", "FFFFFF" }, { "gray", "808080" }, { "grey", "808080" }, { "silver", "C0C0C0" },
            { "red", "FF0000" }, { "maroon", "800000" }, { "orange", "FFA500" }, { "yellow", "FFFF00" }, { "green", "008000" },
            { "lime", "00FF00" }, { "blue", "0000FF" }, { "navy", "000080" }, { "purple", "800080" }, { "brown", "A52A2A" },
            { "pink", "FFC0CB" },
        };

        // yields the colour's code (RRGGBB, capitals); fails when there is none
        public static bool TryParse(object value, out string hex, out string error) {
            hex = null;
            error = null;
            string text = ValueOps.ToText(value).Trim();
            string known;
            if (Names.TryGetValue(text, out known)) { hex = known; return true; }
            if (text.StartsWith("#", StringComparison.Ordinal)) {
                string rest = text.Substring(1);
                // The short form doubles each digit: #abc becomes aabbcc, which is then yielded as
                // AABBCC.
                if (rest.Length == 3) rest = "" + rest[0] + rest[0] + rest[1] + rest[1] + rest[2] + rest[2];
                int code;
                // The hexadecimal parse refuses a code such as #GGHHII. Six hex digits always fit
                // in an int.
                if (rest.Length == 6 && Int32.TryParse(rest, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
                    hex = rest.ToUpperInvariant();
                    return true;
                }
            }
            // Anything else fails here, including a name that is not in the table and a '#' code
            // of any other length.
            error = "„" + text + "“ не е цвят - „#DDEBF7“, „#ddd“ или име: светлосиньо, светлосиво, сиво, жълто, светложълто, зелено, светлозелено, червено, синьо, черно, бяло…";
            return false;
        }
    }
}
