/*
 * Builds the columns of a price-breakdown grid over estimate rows and keeps five optional resource
 * columns in step with the user-given type names. InitColumnCollection creates every column and
 * keeps the five custom-resource columns in fields so they can be changed later. UpdateColumns
 * reads the names from the estimating model's CustomResourcesModel and sets each of those columns'
 * header, tooltip and visibility. The constructor subscribes to change notifications from both the
 * estimating model and its custom-resources model, so renaming a type reruns UpdateColumns.
 * UpdateColumns depends on InitColumnCollection having assigned the five column fields first.
 */
using PEModel;
using PECore;
using PETheme.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PECommon.Converters;

namespace PETableService
{
    /// <summary>
    /// Grid of per-row price components, bound by property name to the row objects. Only the code,
    /// description and unit columns write edits back; every price column is display-only.
    /// </summary>
    public class TableQuantityValues : TableBase
    {
        /// <summary>
        /// These fields hold the same GridColumn instances that are placed in the returned
        /// collection, so changes made in UpdateColumns reach the grid without rebuilding the
        /// columns. They stay null until InitColumnCollection runs.
        /// </summary>
        private GridColumn DirectCustomResource01Column;
        private GridColumn DirectCustomResource02Column;
        private GridColumn DirectCustomResource03Column;
        private GridColumn DirectCustomResource04Column;
        private GridColumn DirectCustomResource05Column;

        /// <summary>
        /// The closing UpdateColumns call sets the starting headers and hides unnamed types. It
        /// dereferences the five column fields, so InitColumnCollection must already have run by
        /// this point, otherwise a NullReferenceException is thrown.
        /// </summary>
        public TableQuantityValues(EstimatingModel estimatingModel)
            : base(estimatingModel)
        {
            // Any property change on the custom-resources model refreshes all five custom columns,
            // whichever name changed.
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            // Needed in addition to the line above, so that a change reported for the estimating
            // model's CustomResourcesModel property also refreshes the columns.
            _estimatingModel.PropertyChanged += _EstimatingModelChanged;
            UpdateColumns();
        }

        /// <summary>
        /// Fixed title shown for this table.
        /// </summary>
        public override string InitTableHeader()
        {
            return "Разбивка на цени";
        }

        /// <summary>
        /// Fixed description text shown alongside the table.
        /// </summary>
        public override string InitTableDescription()
        {
            return "Таблицата с разбивка на цените дава крайните стойности и разпределението им между труд, материали, механизация и други.";
        }

        /// <summary>
        /// Columns are returned in display order: code, description, unit, quantity, total, then
        /// labour, materials and machinery, the five custom types, then other, additional costs and
        /// profit. Code, RowName and RowDimension bind TwoWay so edits are written back to the row.
        /// </summary>
        public override GridColumnCollection InitColumnCollection()
        {
            GridColumnCollection columns = new GridColumnCollection();

            columns.Add(new GridColumn()
            {
                Header = "Основание",
                ToolTip = "Основание на използвания анализ за реда.",
                Width = 100,
                TextAlignment = TextAlignment.Left,
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("Code")
                {
                    Mode = BindingMode.TwoWay
                }
            });
            // The widest column, with wrapping turned on so long descriptions grow the row height
            // instead of being cut off.
            columns.Add(new GridColumn()
            {
                Header = "Описание",
                ToolTip = "Описание на вида работа или клона от работи.",
                Width = 300,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Left,
                HeaderTextAlignment = TextAlignment.Left,
                DataMemberBinding = new Binding("RowName")
                {
                    Mode = BindingMode.TwoWay
                }
            });
            columns.Add(new GridColumn()
            {
                Header = "м-ка",
                ToolTip = "Мярка на вида работа.",
                Width = 96,
                TextAlignment = TextAlignment.Center,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("RowDimension")
                {
                    Mode = BindingMode.TwoWay
                }
            });
            // No Mode is set here, so the binding uses the default mode of the target property.
            // The cell style is looked up by the key "QuantityCellStyle" rather than set through
            // alignment properties.
            columns.Add(new GridColumn()
            {
                Header = "к-во",
                ToolTip = "Количеството от този вид работи.",
                Width = 96,
                HeaderTextAlignment = TextAlignment.Center,
                CellStyle = FindStyle("QuantityCellStyle"),
                DataMemberBinding = new Binding("Quantity")
                {
                    Converter = new DoubleQuantityToStringConverter()
                }
            });
            // Total including profit; OneWay because the grid only displays this value.
            columns.Add(new GridColumn()
            {
                Header = "Цена",
                ToolTip = "Общо за позицията с включена печалба.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("TotalPriceWithProfit")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });
            // Labour, materials and machinery use the same right-aligned, OneWay,
            // DoubleToStringConverter pattern as every price column that follows.
            columns.Add(new GridColumn()
            {
                Header = "Труд",
                ToolTip = "Преки разходи за труд.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectWorkPrice")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });
            columns.Add(new GridColumn()
            {
                Header = "Мат.",
                ToolTip = "Преки разходи за материали.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectMaterialPrice")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });
            columns.Add(new GridColumn()
            {
                Header = "Мех.",
                ToolTip = "Преки разходи за механизация.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectMechanizationPrice")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            // The "Тип 0N" headers and missing tooltips are starting values that UpdateColumns
            // overwrites on its first call. These columns are only stored here and are added to
            // the collection further down.
            DirectCustomResource01Column = new GridColumn()
            {
                Header = "Тип 01",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectCustomResource01Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            };

            DirectCustomResource02Column = new GridColumn()
            {
                Header = "Тип 02",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectCustomResource02Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            };

            DirectCustomResource03Column = new GridColumn()
            {
                Header = "Тип 03",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectCustomResource03Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            };

            DirectCustomResource04Column = new GridColumn()
            {
                Header = "Тип 04",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectCustomResource04Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            };

            DirectCustomResource05Column = new GridColumn()
            {
                Header = "Тип 05",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectCustomResource05Price")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            };

            // Added after machinery and before "Други", so the custom types sit among the
            // direct-cost columns. All five are always in the collection; an unnamed slot is
            // hidden, not removed.
            columns.Add(DirectCustomResource01Column);
            columns.Add(DirectCustomResource02Column);
            columns.Add(DirectCustomResource03Column);
            columns.Add(DirectCustomResource04Column);
            columns.Add(DirectCustomResource05Column);

            // Other direct costs come after every custom type, whether those types are visible or
            // not.
            columns.Add(new GridColumn()
            {
                Header = "Други",
                ToolTip = "Преки разходи за други.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("DirectOtherPrice")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            // Additional costs for the row, separate from the direct-cost columns before it.
            columns.Add(new GridColumn()
            {
                Header = "Доп.",
                ToolTip = "Допълнителни разходи за позицията.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("AdditionalPrice")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });
            // Profit is the last column; the total column near the start already includes it.
            columns.Add(new GridColumn()
            {
                Header = "Печ.",
                ToolTip = "Печалба за позицията.",
                Width = 96,
                TextAlignment = TextAlignment.Right,
                HeaderTextAlignment = TextAlignment.Center,
                DataMemberBinding = new Binding("Profit")
                {
                    Converter = new DoubleToStringConverter(),
                    Mode = BindingMode.OneWay
                }
            });

            return columns;
        }

        /// <summary>
        /// Only the CustomResourcesModel property matters here; every other estimating-model change
        /// returns without touching the columns.
        /// </summary>
        private void _EstimatingModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EstimatingModel.CustomResourcesModel))
                return;
            _estimatingModel.CustomResourcesModel.PropertyChanged -= CustomResourcesModelChanged;
            _estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
            UpdateColumns();
        }

        /// <summary>
        /// PropertyName is ignored, so any notification recomputes all five columns. Each refresh
        /// only sets three properties per column.
        /// </summary>
        private void CustomResourcesModelChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateColumns();
        }

        /// <summary>
        /// Each slot N follows the same rule. A null or empty CustomType0N gives the header "Тип 0N
        /// (Недефиниран)", a tooltip formatted with "Тип 0N", and IsVisible false. Any other name,
        /// including one made only of spaces, because IsNullOrEmpty does not treat whitespace as
        /// empty, becomes the header and goes into the tooltip, and the column is shown. Example:
        /// CustomType02 = "Скеле" gives header "Скеле", tooltip "Преките разходи за Скеле" and a
        /// visible column; setting it back to "" hides it again.
        /// </summary>
        private void UpdateColumns()
        {
            DirectCustomResource01Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? "Тип 01 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType01;
            DirectCustomResource01Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? string.Format("Преките разходи за {0}", "Тип 01") : string.Format("Преките разходи за {0}", _estimatingModel.CustomResourcesModel.CustomType01);
            // Visibility uses the same emptiness test as the header and tooltip, so a hidden
            // column always carries the placeholder header and a visible one carries the user's
            // name.
            DirectCustomResource01Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);

            DirectCustomResource02Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? "Тип 02 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType02;
            DirectCustomResource02Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? string.Format("Преките разходи за {0}", "Тип 02") : string.Format("Преките разходи за {0}", _estimatingModel.CustomResourcesModel.CustomType02);
            // Slot 2 repeats slot 1's rule with CustomType02 and the placeholder "Тип 02".
            DirectCustomResource02Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);

            DirectCustomResource03Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? "Тип 03 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType03;
            DirectCustomResource03Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? string.Format("Преките разходи за {0}", "Тип 03") : string.Format("Преките разходи за {0}", _estimatingModel.CustomResourcesModel.CustomType03);
            // Slot 3 uses the same rule with CustomType03.
            DirectCustomResource03Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03);

            DirectCustomResource04Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? "Тип 04 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType04;
            DirectCustomResource04Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? string.Format("Преките разходи за {0}", "Тип 04") : string.Format("Преките разходи за {0}", _estimatingModel.CustomResourcesModel.CustomType04);
            // Slot 4 uses the same rule with CustomType04.
            DirectCustomResource04Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04);

            DirectCustomResource05Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? "Тип 05 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType05;
            DirectCustomResource05Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? string.Format("Преките разходи за {0}", "Тип 05") : string.Format("Преките разходи за {0}", _estimatingModel.CustomResourcesModel.CustomType05);
            // Slot 5 is the last custom column; after it every custom column's header, tooltip and
            // visibility match the current names.
            DirectCustomResource05Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);
        }
    }
}
