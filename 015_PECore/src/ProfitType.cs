/*
 * Three profit definitions, Standard, Advanced and Full, each with a Bulgarian display label.
 */
using System.ComponentModel;

namespace PECore
{
    public enum ProfitType
    {
        [Description("Стандартна дефиниция")]
        Standard,

        [Description("Разширена дефиниция")]
        Advanced,

        [Description("Пълна дефиниция")]
        Full
    }
}
