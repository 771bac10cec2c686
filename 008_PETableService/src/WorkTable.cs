/*
 * Defines the labour breakdown table with a fixed header, a fixed description and ten grid
 * columns. The first five identify the estimate row (number, basis, description, unit, quantity)
 * and the last five show labour amounts: per-unit direct, whole-position direct, additional,
 * profit and total. No model events are subscribed here, so, unlike the custom resource table,
 * nothing in this class changes its title or visibility after construction.
 */
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PETableService
{
    /// <summary>
    /// The only state used is what TableBase holds; this class supplies the strings and columns
    /// through three overrides.
    /// </summary>
    public class WorkTable : TableBase
    {
        /// <summary>
        /// Passes the model straight to the base class and attaches no handlers, since nothing in
        /// the labour table depends on user-defined names.
        /// </summary>
        public WorkTable(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        public override string InitTableHeader()
        {
            // Returned as a constant, so the header does not depend on any model data.
            return "Разбивка труд";
        }

        public override string InitTableDescription()
        {
            // Fixed description text; it stays constant for the life of the table.
            return "Тази таблица дава разбивка на стойностите на труда. Това включва преки, допълнителни, суми без и с печалба.";
        }

        /// <summary>
        /// Returns a freshly built collection on each call, so changing a column here affects only
        /// tables created afterwards.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            GridColumnCollection columns = new GridColumnCollection();

            // Row number bound OneWay: it is shown but cannot be edited from this grid.
            columns.Add(new GridColumn()
            {
                Header = "Номер",
                ToolTip = "Номер на реда от сметката.",
                Width = 140,
                CellStyle = FindStyle("PathCellStyle"),
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("PathCode")
                {
                    Mode = BindingMode.OneWay
                },
            });

            // Basis, description and unit are TwoWay, so edits in this table write back into the
            // row object.
            columns.Add(new GridColumn()
            {
                Header = "Основание",
                ToolTip = "Основание на използвания анализ за реда.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Left,
                CellStyle = FindStyle("CodeCellStyle"),
                DataMemberBinding = new Binding("Code")
                {
                    Mode = BindingMode.TwoWay,
                },
            });

            columns.Add(new GridColumn()
            {
                Header = "Описание",
                ToolTip = "Описание на вида работа или клона от работи.",
                Width = 350,
                TextWrapping = TextWrapping.Wrap,
                HeaderTextAlignment = TextAlignment.Left,
                CellStyle = FindStyle("NameCellStyle"),
                DataMemberBinding = new Binding("RowName")
                {
                    Mode = BindingMode.TwoWay,
                },
            });

            columns.Add(new GridColumn()
            {
                Header = "м-ка",
                ToolTip = "Мярка на вида работа.",
                Width = 50,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("DimensionCellStyle"),
                DataMemberBinding = new Binding("RowDimension")
                {
                    Mode = BindingMode.TwoWay,
                },
            });

            // Quantity is the only editable numeric column; user text goes through the converter's
            // ConvertBack before reaching the row.
            columns.Add(new GridColumn()
            {
                Header = "к-во",
                ToolTip = "Количеството от този вид работи.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("QuantityCellStyle"),
                DataMemberBinding = new Binding("Quantity")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.TwoWay,
                },
            });

            // Labour amount per unit of measure; the four columns after it are whole-position
            // values. All of them are OneWay and shown read-only.
            columns.Add(new GridColumn()
            {
                Header = "Преки",
                ToolTip = "Преки разходи върху труда за единица мярка.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("UnitDirectWorkPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Direct labour for the whole position, as opposed to the per-unit figure in the
            // previous column.
            columns.Add(new GridColumn()
            {
                Header = "Общо преки",
                ToolTip = "Преките разходи за труда за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("DirectWorkPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Additional labour costs for the whole position share UnitPriceCellStyle with the
            // direct and profit columns.
            columns.Add(new GridColumn()
            {
                Header = "Общо доп.",
                ToolTip = "Допълнителните разходи върху труда за цялата позиции.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("AdditionalWorkPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Profit on labour for the whole position.
            columns.Add(new GridColumn()
            {
                Header = "Общо печ.",
                ToolTip = "Печалбата за труда за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("WorkProfit")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // The only column using TotalPriceCellStyle, marking the labour total apart from the
            // other amount columns.
            columns.Add(new GridColumn()
            {
                Header = "Общо труд",
                ToolTip = "Общо труд за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("TotalPriceCellStyle"),
                DataMemberBinding = new Binding("TotalWorkPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // The caller receives the collection in the order the columns were added, which is
            // their left-to-right order in the grid.
            return columns;
        }
    }
}
