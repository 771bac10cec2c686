/*
 * Defines the materials breakdown table with a fixed header, a fixed description and ten grid
 * columns. Five editable or identifying columns describe the estimate row, and five read-only
 * columns show material amounts: per-unit direct, whole-position direct, additional, profit and
 * total. The class subscribes to no model events, so its title and description are the same
 * constant strings whenever they are requested, and columns are rebuilt from scratch on each
 * InitColumnCollection call.
 */
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PETableService
{
    /// <summary>
    /// Relies on TableBase for all state; it only supplies text and columns through three
    /// overrides.
    /// </summary>
    public class MaterialTable : TableBase
    {
        /// <summary>
        /// Hands the model to the base class; nothing here reacts to later model changes.
        /// </summary>
        public MaterialTable(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        public override string InitTableHeader()
        {
            // Constant header, independent of the model's contents.
            return "Разбивка материали";
        }

        public override string InitTableDescription()
        {
            // Constant description; it does not vary with the estimate.
            return "Тази таблица дава разбивка на стойностите на материалите. Това включва преки, допълнителни, суми без и с печалба.";
        }

        /// <summary>
        /// The first five columns match WorkTable and CustomResource01Table exactly, and only the
        /// five amount columns are specific to materials.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            GridColumnCollection columns = new GridColumnCollection();

            // Row number bound OneWay, so it is shown but not editable.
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

            // Basis, description and unit are TwoWay; edits here update the row object directly.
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

            // Quantity is TwoWay through DoubleToStringConverter, so typed text goes through the
            // converter's ConvertBack before reaching the row.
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


            // Material cost per unit of measure; the remaining columns are for the whole position
            // and all are OneWay, so they refresh from the row but are never written back.
            columns.Add(new GridColumn()
            {
                Header = "Преки",
                ToolTip = "Преките разходи на материалите за единица мярка.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("UnitDirectMaterialPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Direct material cost for the whole position.
            columns.Add(new GridColumn()
            {
                Header = "Общо преки",
                ToolTip = "Преките разходи на материалите за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("DirectMaterialPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Additional costs on materials for the whole position, styled like the direct and
            // profit columns.
            columns.Add(new GridColumn()
            {
                Header = "Общо доп.",
                ToolTip = "Допълнителните разходи върху материалите за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("AdditionalMaterialPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Profit on materials for the whole position.
            columns.Add(new GridColumn()
            {
                Header = "Общо печ.",
                ToolTip = "Печалбата върху материалите за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("MaterialProfit")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Material total, the only column here styled with TotalPriceCellStyle.
            columns.Add(new GridColumn()
            {
                Header = "Общо мат.",
                ToolTip = "Общо материали за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("TotalPriceCellStyle"),
                DataMemberBinding = new Binding("TotalMaterialPrice")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // Column order in the returned collection is the display order in the grid.
            return columns;
        }
    }
}
