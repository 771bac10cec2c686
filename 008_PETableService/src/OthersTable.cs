/*
 * Defines the fixed breakdown grid for resources of the 'other' type: a constant heading, a
 * constant description and ten columns. Unlike the custom resource table, it subscribes to no
 * events and never changes its visibility or texts, because none of them depend on model state.
 * The column layout matches CustomResource02Table column for column, with the same widths, styles
 * and converters. Only the five price bindings point at the Other-named row properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PEModel;
using PETheme.Controls;
using PECommon.Converters;

namespace PETableService
{
    /// <summary>
    /// Relies on TableBase for the estimating model and FindStyle, and adds no fields of its own.
    /// </summary>
    public class OthersTable : TableBase
    {
        #region Constructor

        /// <summary>
        /// Only forwards the model to the base; no change notification is wired, since the heading
        /// and description are constants.
        /// </summary>
        public OthersTable(EstimatingModel estimatingModel) : base(estimatingModel)
        {

        }

        #endregion

        #region Other Methods

        public override string InitTableHeader()
        {
            return "Разбивка други";
        }

        public override string InitTableDescription()
        {
            return "Тази таблица дава разбивка на стойностите на ресурсите тип 'Други'. Това включва преки, допълнителни, суми без и с печалба.";
        }

        /// <summary>
        /// Each call returns a new collection; the first five columns hold row identity and
        /// quantity, and the last five are read-only prices.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            var collection = new GridColumnCollection();

            // The path code column is OneWay, while the next three text columns are TwoWay, so
            // code, name and dimension edits flow back to the row object.
            collection.Add(new GridColumn { Header = "Номер", ToolTip = "Номер на реда от сметката.", Width = 140, CellStyle = FindStyle("PathCellStyle"), HeaderTextAlignment = TextAlignment.Left, DataMemberBinding = new Binding("PathCode") { Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Основание", ToolTip = "Основание на използвания анализ за реда.", Width = 90, HeaderTextAlignment = TextAlignment.Left, CellStyle = FindStyle("CodeCellStyle"), DataMemberBinding = new Binding("Code") { Mode = BindingMode.TwoWay } });
            collection.Add(new GridColumn { Header = "Описание", ToolTip = "Описание на вида работа или клона от работи.", Width = 350, TextWrapping = TextWrapping.Wrap, HeaderTextAlignment = TextAlignment.Left, CellStyle=FindStyle("NameCellStyle"),  DataMemberBinding = new Binding("RowName") { Mode = BindingMode.TwoWay } });
            collection.Add(new GridColumn { Header = "м-ка", ToolTip = "Мярка на вида работа.", Width = 50, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("DimensionCellStyle"), DataMemberBinding = new Binding("RowDimension") { Mode = BindingMode.TwoWay } });
            // Quantity binds TwoWay through DoubleToStringConverter, so the converter is used both
            // for display and for values typed into the cell.
            collection.Add(new GridColumn { Header = "к-во", ToolTip = "Количеството от този вид работи.", Width = 60, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("QuantityCellStyle"), DataMemberBinding = new Binding("Quantity") { Converter = new DoubleToStringConverter(), Mode = BindingMode.TwoWay } });
            // The unit direct price comes from UnitDirectOtherPrice; the whole-item figures that
            // follow are also OneWay, showing values held on the row.
            collection.Add(new GridColumn { Header = "Преки", ToolTip = "Единични преки разходи.", Width = 60, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"), DataMemberBinding = new Binding("UnitDirectOtherPrice") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо преки", ToolTip = "Преките разходи за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"), DataMemberBinding = new Binding("DirectOtherPrice") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо доп.", ToolTip = "Допълнителните разходи за цялата позиции.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"), DataMemberBinding = new Binding("AdditionalOtherPrice") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо печ.", ToolTip = "Печалбата за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"), DataMemberBinding = new Binding("OthersProfit") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            // TotalOthersPrice alone gets TotalPriceCellStyle, which sets the final sum apart from
            // the intermediate columns.
            collection.Add(new GridColumn { Header = "Общо", ToolTip = "Общо за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("TotalPriceCellStyle"), DataMemberBinding = new Binding("TotalOthersPrice") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            

            return collection;
        }

        #endregion
    }
}
