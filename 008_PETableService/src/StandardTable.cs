/*
 * Builds the default bill of quantities grid. It shows an indicator image, the row number, basis
 * code, description, unit and quantity, a hidden time norm, the unit price, the total with profit,
 * and hidden notes. As with the other layouts, TableBase calls the Init overrides from its
 * constructor and then appends five hidden formula columns. Here they land at indexes 10 to 14,
 * after the ten columns defined below.
 */
using PECommon.Converters;
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace PETableService
{
    /// <summary>
    /// Unlike MechanizationTable, this layout starts with an image column, which is why it moves
    /// the hierarchy column to index 1.
    /// </summary>
    public class StandardTable : TableBase
    {
        /// <summary>
        /// estimatingModel is passed straight to TableBase, which needs it non-null for its
        /// PropertyChanged subscription.
        /// </summary>
        public StandardTable(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        public override string InitTableHeader()
        {
            // Set here because this is one of the methods the base constructor calls. Index 1 is
            // the Номер column bound to PathCode, since index 0 holds the indicator image. Left at
            // the default of 0, the hierarchy would sit on the image column.
            HierarchyColumnIndex = 1;
            return "Стандартна таблица";
        }

        public override string InitTableDescription()
        {
            // The description mentions Нвр, which is the UnitExecutionTime column defined below
            // and hidden by default.
            return "Това е стандартна таблица за количествено стойностна сметка. В нея са добавени и параметри, като Нвр.";
        }

        /// <summary>
        /// Called once per table from the TableBase constructor; it returns a new collection, which
        /// the base then extends in place.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            // Code, RowName, RowDimension and Quantity leave Mode unset, so their direction comes
            // from the binding target's default rather than the explicit TwoWay that
            // MechanizationTable uses. Quantity uses DoubleQuantityToStringConverter and Нвр uses
            // Double4ToStringConverter, not the DoubleToStringConverter of the total. Цена takes
            // both its value binding and its read-only binding from FlatRowPriceColumn, so whether
            // the price can be typed in follows each row. Нвр and Бележки start hidden; Бележки is
            // also read-only and bound OneWay.
            var columns = new GridColumnCollection
                {
                  new GridImageColumn
                    {
                        // The indicator column turns the row's Indicator value into an image
                        // through IndicatorToImageConverter. It draws the image at 16 by 16 in a
                        // 30-wide column and binds OneWay, so it only displays state.
                        Header = "И",
                        ToolTip = "Индикатор за дадения ред.",
                        Width = 30,
                        ImageHeight = 16,
                        ImageWidth = 16,
                        HeaderTextAlignment = TextAlignment.Center,
                        DataMemberBinding = new Binding("Indicator")
                        {
                            Mode = BindingMode.OneWay,
                            Converter = new IndicatorToImageConverter()
                        },
                    },
                  new GridColumn
                    {
                        Header = "Номер",
                        ToolTip = "Номер на реда от сметката.",
                        Width = 150,
                        CellStyle = FindStyle("PathCellStyle"),
                        HeaderTextAlignment = TextAlignment.Left,
                        DataMemberBinding = new Binding("PathCode") { Mode = BindingMode.OneWay },
                    },
                    new GridColumn
                    {
                        Header = "Основание",
                        ToolTip = "Основание на използвания анализ за реда.",
                        Width = 110,
                        HeaderTextAlignment = TextAlignment.Left,
                        CellStyle = FindStyle("CodeCellStyle"),
                        DataMemberBinding = new Binding("Code"),
                    },
                    new GridColumn
                    {
                        Header = "Описание",
                        ToolTip = "Описание на вида работа или клона от работи.",
                        Width = 450,
                        TextWrapping = TextWrapping.Wrap,
                        HeaderTextAlignment = TextAlignment.Left,
                        CellStyle = FindStyle("NameCellStyle"),
                        DataMemberBinding = new Binding("RowName"),
                    },
                  new GridColumn
                    {
                        Header = "м-ка",
                        ToolTip = "Мярка на вида работа.",
                        Width = 96,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("DimensionCellStyle"),
                        DataMemberBinding = new Binding("RowDimension"),
                    },
                    new GridColumn()
                    {
                        Header = "к-во",
                        ToolTip = "Количеството от този вид работи.",
                        Width = 96,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("QuantityCellStyle"),
                        DataMemberBinding = new Binding("Quantity")
                        {
                            Converter = new DoubleQuantityToStringConverter(),
                        },
                    },
                    new GridColumn
                    {
                        Header = "Нвр",
                        ToolTip = "Норма време на вида работа.",
                        Width = 96,
                        TextAlignment = TextAlignment.Right,
                        HeaderTextAlignment = TextAlignment.Center,
                        DataMemberBinding = new Binding("UnitExecutionTime")
                        {
                            Converter = new Double4ToStringConverter(),
                            Mode = BindingMode.OneWay,
                        },
                        IsVisible = false,
                    },
                  new GridColumn
                    {
                        Header = "Цена",
                        ToolTip = "Единична цена. При плосък ред (без анализ) се въвежда в клетката.",
                        Width = 96,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("UnitPriceCellStyle"),
                        IsReadOnlyBinding = FlatRowPriceColumn.ReadOnlyBinding(),
                        DataMemberBinding = FlatRowPriceColumn.PriceBinding(),
                     },
                    new GridColumn
                    {
                        Header = "Общо",
                        ToolTip = "Общо за позиция.",
                        Width = 100,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("TotalPriceCellStyle"),
                        DataMemberBinding = new Binding("TotalPriceWithProfit")
                        {
                            Mode = BindingMode.OneWay,
                            Converter = new DoubleToStringConverter()
                        },
                    },
                    new GridColumn
                    {
                        Header = "Бележки",
                        ToolTip = "Бележки за позицията.",
                        Width = 450,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellStyle = FindStyle("NameCellStyle"),
                        IsVisible = false,
                        IsReadOnly = true,
                        TextWrapping = TextWrapping.Wrap,
                        DataMemberBinding = new Binding("Notes") { Mode = BindingMode.OneWay }
                    },
                };
            // Общо is bound OneWay to TotalPriceWithProfit, so the grid shows the total including
            // profit and never writes it back.
            return columns;
        }
    }
}
