/*
 * Defines the table of direct costs and their surcharges across labour, materials, machinery and
 * other costs. Compared with the resource tables it has no row-number column, sets no cell styles
 * or tooltips, and aligns cell text explicitly. It adds a unit execution time column and a price
 * column whose binding and read-only state both come from FlatRowPriceColumn helpers. The overall
 * total is placed before the direct, additional and profit breakdown.
 */
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PETableService
{
    public class TableDirectAndAdditionalValues : TableBase
    {
        /// <summary>
        /// No handlers are attached; header and description are constants.
        /// </summary>
        public TableDirectAndAdditionalValues(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        public override string InitTableHeader()
        {
            return "Таблица с преки разходи и начисления";
        }

        public override string InitTableDescription()
        {
            return "Таблицата дава разбивка на преките разходи за труд, материали, механизация и други заедно с техните начисления.";
        }

        public override GridColumnCollection InitColumnCollection()
        {
            // Columns are built in display order, left to right.
            GridColumnCollection columns = new GridColumnCollection();

            // No Mode is set on the Code, RowName and RowDimension bindings, so WPF uses the
            // default mode declared by the bound target property.
            columns.Add(new GridColumn()
            {
                Header = "Основание",
                Width = 100,
                TextAlignment = TextAlignment.Left,
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("Code")
            });

            columns.Add(new GridColumn()
            {
                Header = "Описание",
                Width = 300,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Left,
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("RowName")
            });

            columns.Add(new GridColumn()
            {
                Header = "м-ка",
                Width = 96,
                TextAlignment = TextAlignment.Center,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("RowDimension")
            });

            // Quantity also uses the default binding mode, converted for display by
            // DoubleToStringConverter.
            columns.Add(new GridColumn()
            {
                Header = "к-во",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("Quantity") { Converter = new PECommon.Converters.DoubleToStringConverter() }
            });

            // Execution time per unit uses Double4ToStringConverter rather than the converter used
            // by the other numeric columns, and is OneWay, so it is display-only.
            columns.Add(new GridColumn()
            {
                Header = "Нвр",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("UnitExecutionTime")
                {
                    Converter = new PECommon.Converters.Double4ToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Both the editability and the bound value of the price cell come from
            // FlatRowPriceColumn, so changes to which rows may edit their price belong there
            // rather than in this column definition.
            columns.Add(new GridColumn()
            {
                Header = "Цена",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                IsReadOnlyBinding = PECommon.Converters.FlatRowPriceColumn.ReadOnlyBinding(),
                DataMemberBinding = PECommon.Converters.FlatRowPriceColumn.PriceBinding()
            });

            // Total including profit, shown before its parts, read-only.
            columns.Add(new GridColumn()
            {
                Header = "Общо",
                Width = 100,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("TotalPriceWithProfit")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // These three amount columns set both DataFormatString and a converter on the binding;
            // the converter runs first and turns the double into a string before any format string
            // is applied.
            columns.Add(new GridColumn()
            {
                Header = "Преки",
                Width = 100,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataFormatString = "{0:N2}",
                DataMemberBinding = new Binding("DirectPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Additional costs for the row, display-only like the direct amount.
            columns.Add(new GridColumn()
            {
                Header = "Доп.",
                Width = 100,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataFormatString = "{0:N2}",
                DataMemberBinding = new Binding("AdditionalPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Profit for the row, the last column in the table.
            columns.Add(new GridColumn()
            {
                Header = "Печ.",
                Width = 100,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataFormatString = "{0:N2}",
                DataMemberBinding = new Binding("Profit")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            return columns;
        }
    }
}
