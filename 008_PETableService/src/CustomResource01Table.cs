/*
 * Builds the grid table for the first user-named custom resource type: ten columns bound to
 * per-row properties, with the amount bindings carrying the CustomResource01 suffix, plus a header
 * and description that embed the resource's chosen name. The constructor attaches two handlers,
 * one to the estimating model and one to its CustomResourcesModel. When either the whole custom
 * resources model is replaced or its CustomType01 name changes, the table recomputes IsVisible,
 * TableHeader and TableDescription from the current name. An empty or null name hides the table
 * and falls back to a generic title.
 */
using PEModel;
using PETheme.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PETableService
{
    /// <summary>
    /// Same column layout as WorkTable and MaterialTable; only the amount bindings, tooltips and
    /// the plain "Общо" last header differ.
    /// </summary>
    public class CustomResource01Table : TableBase
    {
        public CustomResource01Table(EstimatingModel estimatingModel) : base(estimatingModel)
        {
            // Watches the custom resources model instance that is current at construction time, so
            // renaming the resource type refreshes the table.
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            // Also watches the estimating model itself, because assigning a different
            // CustomResourcesModel brings a new name without a CustomType01 notification reaching
            // the handler above.
            _estimatingModel.PropertyChanged += _EstimatingModelChanged;
        }

        public override string InitTableHeader()
        {
            // A null model or an empty name gives the fixed fallback title; otherwise the name is
            // inserted through string.Format, e.g. a name "X" yields "Разбивка X".
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01))
            {
                return "Разбивка ресурс Тип 01";
            }

            return string.Format("Разбивка {0}", _estimatingModel.CustomResourcesModel.CustomType01);
        }

        public override string InitTableDescription()
        {
            // Shares the header's fallback text, so with no name set the header and the
            // description are the same string.
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01))
            {
                return "Разбивка ресурс Тип 01";
            }

            return string.Format("Тази таблица дава разбивка на стойностите на {0}. Това включва преки, допълнителни, суми без и с печалба.", _estimatingModel.CustomResourcesModel.CustomType01);
        }

        /// <summary>
        /// Builds a new collection on every call: the first five columns identify the row and its
        /// quantity, the last five show this resource's amounts.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            GridColumnCollection columns = new GridColumnCollection();

            // PathCode is bound OneWay, so the row number is display-only in this grid.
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

            // Code, RowName, RowDimension and Quantity are TwoWay, so edits made in this grid are
            // written back to the row's properties.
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

            // Because the binding is TwoWay with a converter, text typed by the user passes
            // through the converter's ConvertBack before it reaches Quantity.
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

            // Per-unit direct amount; the following columns give whole-position amounts. All
            // amount bindings are OneWay, so they refresh from the row but cannot be edited here.
            columns.Add(new GridColumn()
            {
                Header = "Преки",
                ToolTip = "Единични преки разходи.",
                Width = 60,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("UnitDirectCustomResource01Price")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            columns.Add(new GridColumn()
            {
                Header = "Общо преки",
                ToolTip = "Преките разходи за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("DirectCustomResource01Price")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            columns.Add(new GridColumn()
            {
                Header = "Общо доп.",
                ToolTip = "Допълнителните разходи за цялата позиции.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("AdditionalCustomResource01Price")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            columns.Add(new GridColumn()
            {
                Header = "Общо печ.",
                ToolTip = "Печалбата за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("UnitPriceCellStyle"),
                DataMemberBinding = new Binding("CustomResource01Profit")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            // The only amount column styled with TotalPriceCellStyle instead of
            // UnitPriceCellStyle.
            columns.Add(new GridColumn()
            {
                Header = "Общо",
                ToolTip = "Общо за цялата позиция.",
                Width = 90,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("TotalPriceCellStyle"),
                DataMemberBinding = new Binding("TotalCustomResource01")
                {
                    Converter = new PECommon.Converters.DoubleToStringConverter(),
                    Mode = BindingMode.OneWay,
                },
            });

            return columns;
        }

        /// <summary>
        /// Ignores every property change on the estimating model except a replacement of
        /// CustomResourcesModel; nameof keeps this check in step with the property name.
        /// </summary>
        private void _EstimatingModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EstimatingModel.CustomResourcesModel))
            {
                return;
            }

            _estimatingModel.CustomResourcesModel.PropertyChanged -= CustomResourcesModelChanged;
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;

            // Visibility follows whether a name exists; header and description are rebuilt right
            // after so they use the same current name.
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }

        private void CustomResourcesModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // The literal must match the CustomType01 property name exactly, otherwise this
            // refresh never runs.
            if (e.PropertyName != "CustomType01")
            {
                return;
            }

            // Same refresh as the handler above, e.g. a name changed from empty to "X" makes the
            // table visible with the header "Разбивка X".
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }
    }
}
