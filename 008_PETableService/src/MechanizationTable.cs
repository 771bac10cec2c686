/*
 * Builds the machinery cost breakdown grid: five columns describe each estimate row, then five
 * show its machinery costs as direct per unit, direct total, additional, profit and overall total.
 * The TableBase constructor calls the three Init overrides in header, description, columns order.
 * It then appends the five hidden formula columns after these ten, so they land at indexes 10 to
 * 14. Because the overrides run inside the base constructor, they must not rely on any field of
 * this class having been set.
 */
using PECommon.Converters;
using System.Windows;
using System.Windows.Data;
using PEModel;
using PETheme.Controls;
using System.Windows.Controls;

namespace PETableService
{
    /// <summary>
    /// HierarchyColumnIndex is not set here, so it keeps its default of 0, which in this layout is
    /// the Номер column bound to PathCode.
    /// </summary>
    public class MechanizationTable : TableBase
    {
        /// <summary>
        /// All work happens in the TableBase constructor; estimatingModel must not be null, since
        /// the base subscribes to its PropertyChanged event.
        /// </summary>
        public MechanizationTable(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        /// <summary>
        /// Called once from the TableBase constructor; the returned text becomes TableHeader.
        /// </summary>
        public override string InitTableHeader()
        {
            return "Разбивка механизация";
        }

        /// <summary>
        /// The returned text becomes TableDescription; it names the cost kinds the columns below
        /// show: direct, additional, and totals without and with profit.
        /// </summary>
        public override string InitTableDescription()
        {
            return "Тази таблица дава разбивка на стойностите на механизацията. Това включва преки, допълнителни, суми без и с печалба.";
        }

        /// <summary>
        /// Each call builds a fresh collection with its own column and converter objects, so no two
        /// tables share column instances, though they share the looked-up styles.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            // The order here is the display order. Of the five row columns, PathCode is OneWay
            // while Code, RowName, RowDimension and Quantity are TwoWay, so edits made in this
            // view write back to the row. The five cost columns bind OneWay through
            // DoubleToStringConverter, so they only display values computed elsewhere and an edit
            // cannot be pushed back into the model.
            var columns = new GridColumnCollection
                {
                  new GridColumn
                    {
                        // FindStyle resolves each style key from application resources while this
                        // table is being built. Every key used below, such as PathCellStyle and
                        // TotalPriceCellStyle, must therefore be loaded before the table is
                        // created. The overall total uses TotalPriceCellStyle, while the four
                        // other cost columns share UnitPriceCellStyle.
                        Header = "Номер",
                        ToolTip = "Номер на реда от сметката.",
                        Width = 140,
                        CellStyle = FindStyle("PathCellStyle"),
                        HeaderTextAlignment = TextAlignment.Left,
                        DataMemberBinding = new Binding("PathCode") { Mode = BindingMode.OneWay },
                    },
                    new GridColumn
                    {
                        Header = "Основание",
                        ToolTip = "Основание на използвания анализ за реда.",
                        Width = 90,
                        HeaderTextAlignment = TextAlignment.Left,
                        CellStyle = FindStyle("CodeCellStyle"),
                        DataMemberBinding = new Binding("Code") { Mode = BindingMode.TwoWay },
                    },
                    new GridColumn
                    {
                        Header = "Описание",
                        ToolTip = "Описание на вида работа или клона от работи.",
                        Width = 350,
                        TextWrapping = TextWrapping.Wrap,
                        HeaderTextAlignment = TextAlignment.Left,
                        CellStyle = FindStyle("NameCellStyle"),
                        DataMemberBinding = new Binding("RowName") { Mode = BindingMode.TwoWay },
                    },
                  new GridColumn
                    {
                        Header = "м-ка",
                        ToolTip = "Мярка на вида работа.",
                        Width = 50,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("DimensionCellStyle"),
                        DataMemberBinding = new Binding("RowDimension") { Mode = BindingMode.TwoWay },
                    },
                    new GridColumn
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
                    },
                    new GridColumn
                    {
                        Header = "Преки",
                        ToolTip = "Преките разходи за механизация за единица мярка.",
                        Width = 60,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("UnitPriceCellStyle"),
                        DataMemberBinding = new Binding("UnitDirectMechanizationPrice")
                        {
                            Converter = new DoubleToStringConverter(),
                            Mode = BindingMode.OneWay,
                        },
                    },
                    new GridColumn
                    {
                        Header = "Общо преки",
                        ToolTip = "Преките разходи за маеханизация за цялата позиция.",
                        Width = 90,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("UnitPriceCellStyle"),
                        DataMemberBinding = new Binding("DirectMechanizationPrice")
                        {
                            Converter = new DoubleToStringConverter(),
                            Mode = BindingMode.OneWay,
                        },
                    },
                    new GridColumn
                    {
                        Header = "Общо доп.",
                        ToolTip = "Допълнителните разходи върху механизацията за цялата позиция.",
                        Width = 90,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("UnitPriceCellStyle"),
                        DataMemberBinding = new Binding("AdditionalMechanizationPrice")
                        {
                            Converter = new DoubleToStringConverter(),
                            Mode = BindingMode.OneWay,

                        },
                    },
                    new GridColumn
                    {
                        Header = "Общо печ.",
                        ToolTip = "Печалбата върху механизацията за цялата позиция.",
                        Width = 90,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("UnitPriceCellStyle"),
                        DataMemberBinding = new Binding("MechanizationProfit")
                        {
                            Converter = new DoubleToStringConverter(),
                            Mode = BindingMode.OneWay,
                        },
                    },
                    new GridColumn
                    {
                        Header = "Общо мех.",
                        ToolTip = "Общо механизация за цялата позиция.",
                        Width = 90,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("TotalPriceCellStyle"),
                        DataMemberBinding = new Binding("TotalMechanizationPrice")
                        {
                            Converter = new DoubleToStringConverter(),
                            Mode = BindingMode.OneWay,
                        },
                    },

                };
            // The returned collection still lacks the formula columns; TableBase assigns it to
            // ColumnCollection and then AddCommonColumns appends F1 to F5 to this same instance.
            return columns;
        }
    }
}
