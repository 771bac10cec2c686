/*
 * Lays out the labour-time grid: code, description, unit and quantity, followed by norm time per
 * unit, total man-hours and man-days. The heading and description are constant, and no events are
 * hooked. Unlike the price tables, this grid sets TextAlignment on each column instead of a
 * CellStyle, and it has no path code column.
 */
using System.Windows;
using PEModel;
using System.Windows.Controls;
using System.Windows.Data;
using PETheme.Controls;
using PECommon.Converters;
using PECommon.Convertors;

namespace PETableService
{
    /// <summary>
    /// Derives from TableBase like the price tables and overrides the same three Init methods.
    /// </summary>
    public class TableProductivityValues:TableBase
    {
        #region Constructor

        /// <summary>
        /// Only forwards the model; nothing in this table depends on model state.
        /// </summary>
        public TableProductivityValues(EstimatingModel estimatingModel) : base(estimatingModel)
        {
        }

        #endregion

        #region OtherMethods

        public override string InitTableHeader()
        {
            return "Таблица Човеко часове";
        }

        public override string InitTableDescription()
        {
            return "Тази таблица служи за преглед на времевите разходи за труд на позициите. В нея могат да бъдат прегледани стойности като Нвр, Ч.Ч. и Ч.Д.";
        }

        public override GridColumnCollection InitColumnCollection()
        {
            // Text columns are left-aligned, numeric ones right-aligned, and headers are centred.
            // Quantity is the only editable number. The three time columns are OneWay values from
            // the row: UnitExecutionTime goes through Double4ToStringConverter, while
            // TotalExecutionTime and ExecutionDays go through
            // DoubleToStringWithDimensionConvertor, with their unit label passed as the
            // ConverterParameter.
            var collection = new GridColumnCollection
            {
                new GridColumn{Header = "Основание",ToolTip = "Основание на използвания анализ за реда.",Width = 100,
                   TextAlignment = TextAlignment.Left,HeaderTextAlignment = TextAlignment.Left,DataMemberBinding = new Binding("Code"){Mode = BindingMode.TwoWay}},

                new GridColumn{Header = "Описание",ToolTip = "Описание на вида работа или клона от работи.",Width = 300,TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Left,HeaderTextAlignment = TextAlignment.Left,DataMemberBinding = new Binding("RowName"){Mode = BindingMode.TwoWay}},

                new GridColumn{Header = "м-ка",ToolTip = "Мярка на вида работа.",Width = 96,TextAlignment = TextAlignment.Center,
                    HeaderTextAlignment = TextAlignment.Center,DataMemberBinding = new Binding("RowDimension"){Mode = BindingMode.TwoWay}},

                new GridColumn{Header = "к-во",ToolTip = "Количеството от този вид работи.",Width = 96,TextAlignment = TextAlignment.Right,
                    HeaderTextAlignment = TextAlignment.Center,DataMemberBinding =new Binding("Quantity"){Converter = new DoubleToStringConverter(),Mode = BindingMode.TwoWay}},

                new GridColumn{Header = "Нвр",ToolTip = "Норма време на вида работа.",Width = 96,TextAlignment = TextAlignment.Right,
                    HeaderTextAlignment = TextAlignment.Center,DataMemberBinding = new Binding("UnitExecutionTime")
                    {Converter = new Double4ToStringConverter(),Mode = BindingMode.OneWay}},

                new GridColumn{Header = "Ч.Ч.",ToolTip = "Необходими човеко часове на вида работа.",Width = 96,TextAlignment = TextAlignment.Right,
                    HeaderTextAlignment = TextAlignment.Center,DataMemberBinding = new Binding("TotalExecutionTime")
                    {Converter = new DoubleToStringWithDimensionConvertor(),ConverterParameter = "ч.ч.",Mode = BindingMode.OneWay}},

                new GridColumn{Header = "Ч.Д.",ToolTip = "Необходими човеко дни на вида работа.",Width = 96,TextAlignment = TextAlignment.Right,
                    HeaderTextAlignment = TextAlignment.Center,DataMemberBinding = new Binding("ExecutionDays")
                    {Converter = new DoubleToStringWithDimensionConvertor(),ConverterParameter = "ч.д.",Mode = BindingMode.OneWay}}
            };

            // The initializer has already added the columns in the listed order, which is the
            // display order.
            return collection;
        }
        #endregion


    }
}
