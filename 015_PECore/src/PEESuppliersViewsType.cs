/*
 * Fifteen supplier views, from Home to Log, each with a Bulgarian Description label. Values are
 * implicit, so Home is 0 and Log is 14, and inserting or reordering members shifts every later
 * number. Mechaniation keeps that spelling in code and must be used as written.
 */
using System.ComponentModel;

namespace PECore
{
    public enum PEESuppliersViewsType
    {
        [Description("Начало")]
        Home,

        [Description("Ценоразписи")]
        PriceList,

        [Description("Доставчици")]
        Suppliers,

        [Description("Типове")]
        Types,

        [Description("Експорти")]
        Exports,

        [Description("Статистика")]
        Statistics,

        [Description("Позиции")]
        Position,

        [Description("Труд")]
        Work,

        [Description("Материали")]
        Materials,

        [Description("Механизация")]
        Mechaniation,

        [Description("Други")]
        Other,

        [Description("Настройки")]
        Settings,

        [Description("Документация")]
        Documentation,

        [Description("Лиценз")]
        License,

        [Description("Лог")]
        Log
    }
}
