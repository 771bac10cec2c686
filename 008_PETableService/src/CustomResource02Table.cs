/*
 * Builds the grid for the breakdown of the second custom resource type: a heading, a description
 * and ten columns bound to row properties such as DirectCustomResource02Price and
 * TotalCustomResource02. The constructor hooks two PropertyChanged events. When the type name
 * changes, or the whole CustomResourcesModel is swapped, the table recomputes IsVisible,
 * TableHeader and TableDescription through the same Init methods. The table shows only while
 * CustomType02 is a non-empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PEModel;
using PETheme.Controls;
using PECommon.Converters;

namespace PETableService
{
    public class CustomResource02Table : TableBase
    {
        #region Constructor

        /// <summary>
        /// Subscribes both to the CustomResourcesModel instance present at construction and to the
        /// estimating model itself, so that replacing that instance also refreshes the table.
        /// </summary>
        public CustomResource02Table(EstimatingModel estimatingModel) : base(estimatingModel)
        {
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            _estimatingModel.PropertyChanged += _EstimatingModelChanged;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Falls back to a fixed generic heading when there is no model or the type name is null or
        /// empty; otherwise the user-given type name is inserted after the first word of the
        /// heading.
        /// </summary>
        public override string InitTableHeader()
        {
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02))
            {
               return  "Разбивка ресурс Тип 02";
            }

            return string.Format("Разбивка {0}", _estimatingModel.CustomResourcesModel.CustomType02);
        }

        /// <summary>
        /// Uses the same empty-name test as the header, so the fallback description is the same
        /// text as the fallback heading rather than a full sentence.
        /// </summary>
        public override string InitTableDescription()
        {
            if (_estimatingModel == null || string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02))
            {
                return "Разбивка ресурс Тип 02";
            }
            return string.Format("Тази таблица дава разбивка на стойностите на {0}. Това включва преки, допълнителни, суми без и с печалба.", _estimatingModel.CustomResourcesModel.CustomType02);
        }

        /// <summary>
        /// Builds a new collection on each call; the order of Add calls is the on-screen column
        /// order, and every numeric column gets its own converter instance.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            var collection = new GridColumnCollection();

            // The path code column is display-only (OneWay), while code, name and dimension below
            // bind TwoWay so grid edits are written back to the row.
            collection.Add(new GridColumn { Header = "Номер", ToolTip= "Номер на реда от сметката.", Width = 140, CellStyle = FindStyle("PathCellStyle"), HeaderTextAlignment = TextAlignment.Left, DataMemberBinding = new Binding("PathCode") { Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Основание", ToolTip = "Основание на използвания анализ за реда.", Width = 90, HeaderTextAlignment = TextAlignment.Left, CellStyle = FindStyle("CodeCellStyle"), DataMemberBinding = new Binding("Code") { Mode = BindingMode.TwoWay } });
            collection.Add(new GridColumn { Header = "Описание", ToolTip = "Описание на вида работа или клона от работи.", Width = 350, TextWrapping = TextWrapping.Wrap, HeaderTextAlignment = TextAlignment.Left, CellStyle = FindStyle("NameCellStyle"), DataMemberBinding = new Binding("RowName") { Mode = BindingMode.TwoWay } });
            collection.Add(new GridColumn { Header = "м-ка", ToolTip = "Мярка на вида работа.", Width = 50, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("DimensionCellStyle"), DataMemberBinding = new Binding("RowDimension") { Mode = BindingMode.TwoWay } });
            // Quantity is the only editable numeric column; because the binding is TwoWay, the
            // converter is used in both directions.
            collection.Add(new GridColumn { Header = "к-во", ToolTip = "Количеството от този вид работи.", Width = 60, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("QuantityCellStyle"), DataMemberBinding = new Binding("Quantity") { Converter = new DoubleToStringConverter(), Mode = BindingMode.TwoWay } });
            // All price columns are OneWay, so they show values read from the row and cannot be
            // typed into; only the bound property names differ from OthersTable.
            collection.Add(new GridColumn { Header = "Преки", ToolTip = "Единични преки разходи.", Width = 60, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"), DataMemberBinding = new Binding("UnitDirectCustomResource02Price") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо преки", ToolTip = "Преките разходи за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"),  DataMemberBinding = new Binding("DirectCustomResource02Price") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо доп.", ToolTip = "Допълнителните разходи за цялата позиции.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"),  DataMemberBinding = new Binding("AdditionalCustomResource02Price") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо печ.", ToolTip = "Печалбата за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle = FindStyle("UnitPriceCellStyle"),  DataMemberBinding = new Binding("CustomResource02Profit") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });
            collection.Add(new GridColumn { Header = "Общо", ToolTip = "Общо за цялата позиция.", Width = 90, HeaderTextAlignment = TextAlignment.Center, CellStyle= FindStyle("TotalPriceCellStyle"), DataMemberBinding = new Binding("TotalCustomResource02") { Converter = new DoubleToStringConverter(), Mode = BindingMode.OneWay } });

            return collection;
        }

        #endregion

        #region Event Methods

        void _EstimatingModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a swap of the whole CustomResourcesModel matters here; changes to other
            // estimating-model properties are ignored.
            if (e.PropertyName != "CustomResourcesModel") return;
            _estimatingModel.CustomResourcesModel.PropertyChanged -= CustomResourcesModelChanged;
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            // Reads the name through the current CustomResourcesModel, so after a swap the new
            // instance's name decides visibility and texts.
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }

        void CustomResourcesModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to CustomType02; the three updates mirror the other handler, so both
            // paths leave the table in the same state.
            if (e.PropertyName != "CustomType02") return;
            IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);
            TableHeader = InitTableHeader();
            TableDescription = InitTableDescription();
        }

        #endregion
    }
}
