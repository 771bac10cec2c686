/*
 * Search or Replace, each with a Bulgarian Description label; Search is zero.
 */
using System.ComponentModel;

namespace PECore
{
    public enum SearchAndReplaceType
    {
        [Description("Търсене")]
        Search,

        [Description("Заместване")]
        Replace
    }
}
