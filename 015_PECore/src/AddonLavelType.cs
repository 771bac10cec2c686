/*
 * Three addon levels, N1 to N3, each with a Bulgarian display label.
 */
using System.ComponentModel;

namespace PECore
{
    public enum AddonLavelType
    {
        [Description("Първо ниво")]
        N1,
        [Description("Второ ниво")]
        N2,
        [Description("Трето ниво")]
        N3
    }
}
