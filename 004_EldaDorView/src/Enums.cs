/*
 * Declares enumerations shared by the quantities UI: the grouping levels of the report tree, the
 * presentations of the bottom data panel, and the base kinds of estimate rows. On the data view
 * modes, the Description attributes carry the caption shown for each mode.
 */
using EldaDor;
using SysaRio;
using System;
using System.ComponentModel;

namespace EldaDorView
{
    /// <summary>Grouping levels of the report tree.</summary>
    public enum DataGroupLevel
    {
        Drawing,
        Subject,
        Type,
        Unit,
        Diameter,
        Shape
    }

    /// <summary>Data presentations shown in the bottom panel.</summary>
    public enum DataViewMode
    {
        [Description("Таблица")]
        Table,
        [Description("Справка")]
        Report,
        [Description("Общо")]
        Total,
        [Description("Армировка")]
        Rebar,
        [Description("Сметка")]
        Estimate,
        [Description("Дървен материал")]
        Timber,
        [Description("Стомана")]
        Steel
    }

    /// <summary>Base kind of every estimate row.</summary>
    public enum EstimateItemKind { Section, Row, Child, Total }
}
