/*
 * Nine resource kinds: the fixed Work, Material, Mechanization and Other, then CustomType01 to
 * CustomType05. They are numbered 0 to 8 and each has a Bulgarian Description label.
 */
using System.ComponentModel;

namespace PECore
{
    public enum ResourceType
    {
        [Description("Труд")]
        Work,
        [Description("Материали")]
        Material,
        [Description("Механизация")]
        Mechanization,
        [Description("Други")]
        Other,
        [Description("Тип 01")]
        CustomType01,
        [Description("Тип 02")]
        CustomType02,
        [Description("Тип 03")]
        CustomType03,
        [Description("Тип 04")]
        CustomType04,
        [Description("Тип 05")]
        CustomType05
    }
}
