/*
 * Builds the columns of a read-only grid that splits each estimate row's unit price into direct
 * and additional costs, and keeps the ten custom-resource columns in step with the names set in
 * the estimating model's CustomResourcesModel. InitColumnCollection creates every column and keeps
 * the ten custom-resource columns in fields so they can be changed later. UpdateColumns then sets
 * their headers, tooltips and visibility from CustomType01 to CustomType05. It runs once at
 * construction and again whenever either model raises PropertyChanged for a relevant change.
 * UpdateColumns needs InitColumnCollection to have filled those fields first.
 */
using PECore;
using Converters = PECommon.Converters;
using PEModel;
using PETheme.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace PETableService
{
	/// <summary>
	/// Each cost group has the same layout: a total, then labour, materials, machinery, five custom
	/// types and other. Profit comes last, after the additional group.
	/// </summary>
	public class TableUnitValues : TableBase
	{
		/// <summary>
		/// The five direct-cost columns for the custom resource types are kept in fields, not only
		/// in the collection, so UpdateColumns can rename and hide them after the grid is built.
		/// </summary>
		private GridColumn DirectCustomResource01Column;
		private GridColumn DirectCustomResource02Column;
		private GridColumn DirectCustomResource03Column;
		private GridColumn DirectCustomResource04Column;
		private GridColumn DirectCustomResource05Column;
		/// <summary>
		/// These are the additional-cost counterparts of the direct fields above. Slot N in both
		/// groups is driven by the same CustomTypeN name, so the two groups always show or hide
		/// together.
		/// </summary>
		private GridColumn AdditionalCustomResource01Column;
		private GridColumn AdditionalCustomResource02Column;
		private GridColumn AdditionalCustomResource03Column;
		private GridColumn AdditionalCustomResource04Column;
		private GridColumn AdditionalCustomResource05Column;

		/// <summary>
		/// The constructor subscribes to both models before the first refresh, so any change after
		/// construction also reaches the columns. The event handlers hold a reference to this table
		/// for as long as the models keep the subscriptions.
		/// </summary>
		public TableUnitValues(EstimatingModel estimatingModel) : base(estimatingModel)
		{
			// This catches renames of individual custom types, for example CustomType03 changing
			// from empty to a name, which makes both type-03 columns appear.
			_estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
			// This catches the case where the whole CustomResourcesModel is reported as changed.
			// Changes inside the model arrive through the subscription above.
			_estimatingModel.PropertyChanged += _EstimatingModelChanged;

			// This runs after base(estimatingModel) has finished. It dereferences all ten
			// custom-resource column fields, so it would throw NullReferenceException if
			// InitColumnCollection had not assigned them by this point.
			UpdateColumns();
		}

		#region Основни функции за наследници

		/// <summary>
		/// Returns the fixed Bulgarian caption shown as the table's title.
		/// </summary>
		public override string InitTableHeader()
		{
			return "Разбивка на единични цени";
		}

		/// <summary>
		/// Returns the fixed Bulgarian text that describes the table to the user.
		/// </summary>
		public override string InitTableDescription()
		{
			return "Тази таблица дава разбивка на единичните стойности на позиция. В нея може да се видят единичните стойности за труд, материали, механизация и други.";
		}

		/// <summary>
		/// Creates the full column set in display order: code, description, unit and price, then
		/// the direct group, the additional group and profit. Every cost column binds OneWay
		/// through DoubleToStringConverter, so those cells only display values computed on the row.
		/// Only the first three columns bind TwoWay, and the price column uses the
		/// FlatRowPriceColumn bindings for its value and read-only state. The ten custom-resource
		/// columns are assigned to fields as a side effect, and UpdateColumns depends on that.
		/// </summary>
		public override GridColumnCollection InitColumnCollection()
		{
			// A new collection is built on every call. If this method runs again, the
			// custom-resource fields are reassigned to the new column objects, and later
			// UpdateColumns calls affect only those.
			GridColumnCollection columns = new GridColumnCollection();

			// Основание
			columns.Add(new GridColumn
			{
				Header = "Основание",
				ToolTip = "Основание на използвания анализ за реда.",
				Width = 100,
				TextAlignment = TextAlignment.Left,
				HeaderTextAlignment = TextAlignment.Left,
				DataMemberBinding = new Binding("Code") { Mode = BindingMode.TwoWay }
			});

			// Описание на вида работа
			columns.Add(new GridColumn
			{
				Header = "Описание",
				ToolTip = "Описание на вида работа или клона от работи.",
				Width = 300,
				TextWrapping = TextWrapping.Wrap,
				TextAlignment = TextAlignment.Left,
				HeaderTextAlignment = TextAlignment.Left,
				DataMemberBinding = new Binding("RowName") { Mode = BindingMode.TwoWay },
			});

			// Мярка
			columns.Add(new GridColumn
			{
				Header = "м-ка",
				ToolTip = "Мярка на вида работа.",
				Width = 96,
				TextAlignment = TextAlignment.Center,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("RowDimension") { Mode = BindingMode.TwoWay },
			});

			// Цена
			columns.Add(new GridColumn
			{
				Header = "Цена",
				ToolTip = "Единична цена. При плосък ред (без анализ) се въвежда в клетката.",
				Width = 96,
				HeaderTextAlignment = TextAlignment.Center,
				CellStyle = FindStyle("TotalPriceCellStyle"),
				IsReadOnlyBinding = Converters.FlatRowPriceColumn.ReadOnlyBinding(),
				DataMemberBinding = Converters.FlatRowPriceColumn.PriceBinding(),
			});

			// Преки
			columns.Add(new GridColumn
			{
				Header = "Преки",
				ToolTip = "Преките разходи за единица мярка.",
				Width = 96,
				HeaderTextAlignment = TextAlignment.Center,
				CellStyle = FindStyle("TotalPriceCellStyle"),
				DataMemberBinding = new Binding("UnitDirectPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Труд
			columns.Add(new GridColumn
			{
				Header = "Труд",
				ToolTip = "Преките разходи за труд.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectWorkPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Мат.
			columns.Add(new GridColumn
			{
				Header = "Мат.",
				ToolTip = "Преките разходи за материали.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectMaterialPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Мех
			columns.Add(new GridColumn
			{
				Header = "Мех.",
				ToolTip = "Преките разходи за механизация.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectMechanizationPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Custom 01 - Директни
			DirectCustomResource01Column = new GridColumn
			{
				Header = "Тип 01",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectCustomResource01Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 02 - Директни
			DirectCustomResource02Column = new GridColumn
			{
				Header = "Тип 02",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectCustomResource02Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 03
			DirectCustomResource03Column = new GridColumn
			{
				Header = "Тип 03",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectCustomResource03Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 04
			DirectCustomResource04Column = new GridColumn
			{
				Header = "Тип 04",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectCustomResource04Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 05 - Директни
			DirectCustomResource05Column = new GridColumn
			{
				Header = "Тип 05",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectCustomResource05Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// The five direct custom columns are added right after machinery and before other, so
			// their position in the grid is fixed. Their headers and visibility are set at first
			// only by this constructor code and are overwritten by UpdateColumns.
			columns.Add(DirectCustomResource01Column);
			columns.Add(DirectCustomResource02Column);
			columns.Add(DirectCustomResource03Column);
			columns.Add(DirectCustomResource04Column);
			columns.Add(DirectCustomResource05Column);

			// Oт други
			columns.Add(new GridColumn
			{
				Header = "Други",
				ToolTip = "Преки разходи върху други.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitDirectOtherPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Допълнителни
			columns.Add(new GridColumn
			{
				Header = "Доп.",
				ToolTip = "Общо допълнителни разходи за единица мярка.",
				Width = 96,
				HeaderTextAlignment = TextAlignment.Center,
				CellStyle = FindStyle("TotalPriceCellStyle"),
				DataMemberBinding = new Binding("UnitAdditionalPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Труд
			columns.Add(new GridColumn
			{
				Header = "Труд",
				ToolTip = "Допълнителни разходи върху труда",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalWorkPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Мат.
			columns.Add(new GridColumn
			{
				Header = "Мат.",
				ToolTip = "Допълнителни разходи върху материалите",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalMaterialPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Мех.
			columns.Add(new GridColumn
			{
				Header = "Мех.",
				ToolTip = "Допълнителни разходи върху механизацията",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalMechanizationPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Custom 01 - Допълнителни
			AdditionalCustomResource01Column = new GridColumn
			{
				Header = "Тип 01",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalCustomResource01Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 02 - Допълнителни
			AdditionalCustomResource02Column = new GridColumn
			{
				Header = "Тип 02",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalCustomResource02Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 03
			AdditionalCustomResource03Column = new GridColumn
			{
				Header = "Тип 03",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalCustomResource03Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 04
			AdditionalCustomResource04Column = new GridColumn
			{
				Header = "Тип 04",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalCustomResource04Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// Custom 05 - Допълнителни
			AdditionalCustomResource05Column = new GridColumn
			{
				Header = "Тип 05",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalCustomResource05Price") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			};

			// The five additional custom columns are placed after additional machinery, mirroring
			// the direct group so that slot N sits in the same relative spot in both groups.
			columns.Add(AdditionalCustomResource01Column);
			columns.Add(AdditionalCustomResource02Column);
			columns.Add(AdditionalCustomResource03Column);
			columns.Add(AdditionalCustomResource04Column);
			columns.Add(AdditionalCustomResource05Column);

			// Oт други
			columns.Add(new GridColumn
			{
				Header = "Други",
				ToolTip = "Допълнителни разходи за други.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitAdditionalOtherPrice") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// Печалба
			columns.Add(new GridColumn
			{
				Header = "Печ.",
				ToolTip = "Печалба за единица мярка.",
				Width = 96,
				TextAlignment = TextAlignment.Right,
				HeaderTextAlignment = TextAlignment.Center,
				DataMemberBinding = new Binding("UnitProfit") { Converter = new Converters.DoubleToStringConverter(), Mode = BindingMode.OneWay }
			});

			// The custom-resource columns in the returned collection have no tooltip yet.
			// UpdateColumns supplies one.
			return columns;
		}

		#endregion

		/// <summary>
		/// Handles PropertyChanged on the estimating model itself. It refreshes the columns only
		/// for the CustomResourcesModel property and ignores every other property.
		/// </summary>
		private void _EstimatingModelChanged(object sender, PropertyChangedEventArgs e)
		{
			// nameof here gives the plain string "CustomResourcesModel". A PropertyChanged event
			// with a null or empty PropertyName does not match, so it returns without refreshing.
			if (e.PropertyName != nameof(_estimatingModel.CustomResourcesModel))
			{
				return;
			}

			// The refresh reads the current CustomResourcesModel through _estimatingModel. The new
			// names therefore take effect even when the whole model object has been replaced.
			_estimatingModel.CustomResourcesModel.PropertyChanged -= CustomResourcesModelChanged;
			_estimatingModel.CustomResourcesModel.PropertyChanged += CustomResourcesModelChanged;
			UpdateColumns();
		}

		/// <summary>
		/// Any property change on CustomResourcesModel, related to names or not, triggers a full
		/// refresh of all ten columns. The refresh is cheap and sets the same values again when
		/// nothing relevant changed.
		/// </summary>
		private void CustomResourcesModelChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateColumns();
		}

		/// <summary>
		/// For each slot N from 01 to 05, this reads CustomTypeN once for the direct column and
		/// once for the additional column. An empty or null name gives a placeholder header and
		/// hides the column. Any other name becomes the header and makes the column visible. For
		/// example, CustomType02 = "Scaffolding" makes both type-02 columns visible with the header
		/// "Scaffolding", while CustomType04 = "" hides both type-04 columns under "Тип 04
		/// (Недефиниран)".
		/// </summary>
		private void UpdateColumns()
		{
			// Директни
			DirectCustomResource01Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? "Тип 01 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType01;
			// The tooltip branches the same way as the header: an empty name falls back to the
			// fixed label "Тип 01", and a set name is placed directly into the tooltip text.
			DirectCustomResource01Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? $"Преките разходи за {"Тип 01"}" : $"Преките разходи за {_estimatingModel.CustomResourcesModel.CustomType01}";
			// Visibility uses the same IsNullOrEmpty test as the header. A name made only of
			// spaces is not empty, so it shows a column with a blank-looking header.
			DirectCustomResource01Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);

			// Slot 02 repeats the slot 01 pattern using CustomType02.
			DirectCustomResource02Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? "Тип 02 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType02;
			DirectCustomResource02Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? $"Преките разходи за {"Тип 02"}" : $"Преките разходи за {_estimatingModel.CustomResourcesModel.CustomType02}";
			DirectCustomResource02Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);

			// Slot 03 repeats the same pattern using CustomType03.
			DirectCustomResource03Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? "Тип 03 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType03;
			DirectCustomResource03Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? $"Преките разходи за {"Тип 03"}" : $"Преките разходи за {_estimatingModel.CustomResourcesModel.CustomType03}";
			DirectCustomResource03Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03);

			// Slot 04 repeats the same pattern using CustomType04.
			DirectCustomResource04Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? "Тип 04 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType04;
			DirectCustomResource04Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? $"Преките разходи за {"Тип 04"}" : $"Преките разходи за {_estimatingModel.CustomResourcesModel.CustomType04}";
			DirectCustomResource04Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04);

			// Slot 05 repeats the same pattern using CustomType05. It is the last of the five
			// direct custom columns.
			DirectCustomResource05Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? "Тип 05 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType05;
			DirectCustomResource05Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? $"Преките разходи за {"Тип 05"}" : $"Преките разходи за {_estimatingModel.CustomResourcesModel.CustomType05}";
			DirectCustomResource05Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);

			// Допълнителни
			AdditionalCustomResource01Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? "Тип 01 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType01;
			// When a name is set, the additional-cost tooltip uses its own wording, "Допълнителни
			// разходи за", followed by the name. When the name is empty, it uses the same fallback
			// text as the direct column.
			AdditionalCustomResource01Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01) ? $"Преките разходи за {"Тип 01"}" : $"Допълнителни разходи за {_estimatingModel.CustomResourcesModel.CustomType01}";
			// This uses the same condition as the direct type-01 column, so each pair of columns
			// for slot 01 is visible or hidden together.
			AdditionalCustomResource01Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);

			// Additional slot 02 follows the same pattern as additional slot 01, driven by
			// CustomType02.
			AdditionalCustomResource02Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? "Тип 02 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType02;
			AdditionalCustomResource02Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02) ? $"Преките разходи за {"Тип 02"}" : $"Допълнителни разходи за {_estimatingModel.CustomResourcesModel.CustomType02}";
			AdditionalCustomResource02Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);

			// Additional slot 03 follows the same pattern, driven by CustomType03.
			AdditionalCustomResource03Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? "Тип 03 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType03;
			AdditionalCustomResource03Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03) ? $"Преките разходи за {"Тип 03"}" : $"Допълнителни разходи за {_estimatingModel.CustomResourcesModel.CustomType03}";
			AdditionalCustomResource03Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03);

			// Additional slot 04 follows the same pattern, driven by CustomType04.
			AdditionalCustomResource04Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? "Тип 04 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType04;
			AdditionalCustomResource04Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04) ? $"Преките разходи за {"Тип 04"}" : $"Допълнителни разходи за {_estimatingModel.CustomResourcesModel.CustomType04}";
			AdditionalCustomResource04Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04);

			// Additional slot 05 follows the same pattern, driven by CustomType05. This completes
			// the refresh. Nothing is cached between calls, so every run reflects the model's
			// current names.
			AdditionalCustomResource05Column.Header = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? "Тип 05 (Недефиниран)" : _estimatingModel.CustomResourcesModel.CustomType05;
			AdditionalCustomResource05Column.ToolTip = string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05) ? $"Преките разходи за {"Тип 05"}" : $"Допълнителни разходи за {_estimatingModel.CustomResourcesModel.CustomType05}";
			AdditionalCustomResource05Column.IsVisible = !string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);
		}
	}
}
