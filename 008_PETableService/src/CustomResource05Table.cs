/*
 * Builds the breakdown table for the fifth user-named custom resource type. InitColumnCollection
 * lays out ten grid columns, bound by property name to each estimate row, running from path code
 * and quantity to the direct, additional, profit and total amounts for this type. InitTableHeader
 * and InitTableDescription turn the name in CustomResourcesModel.CustomType05 into the title and
 * description, and fall back to a fixed generic text when that name is null or empty. The
 * constructor hooks two PropertyChanged events, so renaming the type, or a change reported for the
 * whole CustomResourcesModel, recomputes visibility, title and description from the current name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PECommon.Converters;
using PECore;
using PEModel;
using PETheme.Controls;

namespace PETableService
{
    /// <summary>
    /// Bound to the Type 05 slot only. The CustomResource04Table and CustomResource03Table classes
    /// differ only in that slot suffix, so a layout change made here has to be repeated in each of
    /// them.
    /// </summary>
    public class CustomResource05Table : TableBase
    {
        /// <summary>
        /// Subscribes at two levels: on CustomResourcesModel to catch a rename of CustomType05, and
        /// on EstimatingModel to catch a change reported for the CustomResourcesModel property
        /// itself. Both reads go through _estimatingModel, so it and its CustomResourcesModel must
        /// already be set when this runs.
        /// </summary>
        public CustomResource05Table(EstimatingModel estimatingModel) : base(estimatingModel)
        {
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            _estimatingModel.PropertyChanged += _EstimatingModelChanged;
        }

        /// <summary>
        /// Example: CustomType05 = "Scaffolding" gives the prefix followed by "Scaffolding", while
        /// null or "" gives the fixed numbered fallback, so the title is never left blank. The null
        /// test on _estimatingModel comes first, so the name is never read from a null model.
        /// </summary>
        public override string InitTableHeader()
        {
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05))
                return "Разбивка ресурс Тип 05";
            return string.Format("Разбивка {0}", _estimatingModel.CustomResourcesModel.CustomType05);
        }

        /// <summary>
        /// Uses the same test as InitTableHeader. On the fallback path it returns exactly the
        /// header text, so an unnamed type has a description equal to its title. With a name, the
        /// name fills {0} once.
        /// </summary>
        public override string InitTableDescription()
        {
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05))
                return "Разбивка ресурс Тип 05";
            return string.Format(
                "Тази таблица дава разбивка на стойностите на {0}. Това включва преки, допълнителни, суми без и с печалба.",
                _estimatingModel.CustomResourcesModel.CustomType05);
        }

        /// <summary>
        /// Builds a fresh collection on every call, and columns show in the order they are added.
        /// Binding paths are resolved by name on each row object at runtime, so a renamed row
        /// property leaves its column empty instead of failing to compile.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            var columns = new GridColumnCollection();
            // The row number column is display-only: OneWay never writes a cell edit back to the
            // row.
            columns.Add(new GridColumn
            {
                Header = "Номер",
                ToolTip = "Номер на реда от сметката.",
                Width = 140,
                CellStyle = FindStyle("PathCellStyle"),
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("PathCode")
                {
                    Mode = BindingMode.OneWay
                }
            });

            // Code, RowName, RowDimension and Quantity bind TwoWay, so edits in these cells are
            // written back to the row. Every computed amount column below is OneWay.
            columns.Add(new GridColumn
            {
                Header = "Основание",
                ToolTip = "Основание на използвания анализ за реда.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Left,
                CellStyle = FindStyle("CodeCellStyle"),
                DataMemberBinding = new Binding("Code") { Mode = BindingMode.TwoWay }
            });

            columns.Add(new GridColumn
            {
                Header = "Описание",
                ToolTip = "Описание на вида работа или клона от работи.",
                Width = 350,
                TextWrapping = TextWrapping.Wrap,
                HeaderTextAlignment = TextAlignment.Left,
                CellStyle = FindStyle("NameCellStyle"),
                DataMemberBinding = new Binding("RowName") { Mode = BindingMode.TwoWay }
            });

            columns.Add(new GridColumn
            {
                Header = "м-ка",
                ToolTip = "Мярка на вида работа.",
                Width = 50,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("DimensionCellStyle"),
                DataMemberBinding = new Binding("RowDimension") { Mode = BindingMode.TwoWay }
            });

            // Quantity is the only editable numeric column, so its DoubleToStringConverter is used
            // for ConvertBack on edits as well as Convert for display.
            columns.Add(new GridColumn
            {
                Header = "к-во",
                ToolTip = "Количеството от този вид работи.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("QuantityCellStyle"),
                DataMemberBinding = new Binding("Quantity")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.TwoWay
                }
            });

            // All five amount columns read the Type 05 row properties. This is the only place the
            // table chooses which resource type's figures are shown.
            columns.Add(new GridColumn
            {
                Header = "Преки",
                ToolTip = "Единични преки разходи.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("UnitDirectCustomResource05Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            columns.Add(new GridColumn
            {
                Header = "Общо преки",
                ToolTip = "Преките разходи за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("DirectCustomResource05Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            columns.Add(new GridColumn
            {
                Header = "Общо доп.",
                ToolTip = "Допълнителните разходи за цялата позиции.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("AdditionalCustomResource05Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            columns.Add(new GridColumn
            {
                Header = "Общо печ.",
                ToolTip = "Печалбата за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("CustomResource05Profit")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            // Only the total uses TotalPriceCellStyle, which sets it apart from the four
            // UnitPriceCellStyle amount columns before it.
            columns.Add(new GridColumn
            {
                Header = "Общо",
                ToolTip = "Общо за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("TotalPriceCellStyle"),
                DataMemberBinding = new Binding("TotalCustomResource05")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });
            return columns;
        }

        /// <summary>
        /// Returns at once for any property name other than CustomResourcesModel. It then re-reads
        /// the name through _estimatingModel rather than the sender, so it sees whichever
        /// CustomResourcesModel the estimate holds now.
        /// </summary>
        private void _EstimatingModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CustomResourcesModel")
                return;
            _estimatingModel.CustomResourcesModel.PropertyChanged -= CustomResourcesModelChanged;
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }

        /// <summary>
        /// Filters on CustomType05, so renaming another slot leaves this table alone. Visibility
        /// uses the same non-empty test as InitTableHeader, so after this runs a visible table
        /// carries the named title and a hidden one carries the fallback.
        /// </summary>
        private void CustomResourcesModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CustomType05")
                return;
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }
    }
}
