/*
 * RowModel is a leaf row in the estimate tree. It stores only a few values itself: a path, a name,
 * a unit of measure, a rounded quantity, a flag and the analysis it prices from. Almost every
 * figure it shows is a getter that is recomputed on each read. Unit prices, execution time,
 * additional prices and profit rates come from the analysis, pass through RowCalculator together
 * with Quantity into per-resource totals, and then into profits and final totals. Because those
 * getters have no backing fields, views refresh only when their names are announced, so setters
 * that change an input call RaiseResults, and RaiseAll adds the tree and identity properties on
 * top.
 */
using System;
using System.Collections.Generic;
using PECore;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using RowCalculator = PEModel.RowCalculator;

#pragma warning disable IDE1006 // Naming Styles
namespace PEModel5
{
    /// <summary>
    /// Моделта на позицията в сметката.
    /// </summary>

    [Serializable]
    public class RowModel : RowBase
    {

        /// <summary>
        /// Backing field for Path, the dotted position of the row in the estimate tree; PathCode is
        /// converted from it on every read rather than stored.
        /// </summary>
        private string _path;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Път", Description = "Пътят на позицията показва, къде се намира в дървовиднат структура. За пример 5.1.2.", GroupName = "Дървовидна структура"), ]
        public override string Path
        {
            // Returns the stored text unchanged; only PathCode goes through the numeration
            // settings.
            get => _path;
            set
            {
                // The new value is stored first, so UpdatePaths and the PathCode getter, which
                // both run afterwards, read the new path and not the old one.
                SetProperty(ref _path, value);
               
                // UpdatePaths comes from RowBase and is called on every assignment, whatever
                // SetProperty did, because nothing here checks SetProperty's outcome before
                // calling it.
                UpdatePaths();
                // PathCode has no field of its own and is derived from Path and NumerationModel,
                // so it has to be announced by hand whenever either of them changes; the
                // NumerationModel setter does the same.
                OnPropertyChanged(nameof(PathCode));
            }
        }

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Основание", Description = "Основанието, което показва от къде е взет анализа на позицията.", GroupName = "Дървовидна структура"), ]
        public override string PathCode => NumerationHelper.SafeConvertCode(Path, NumerationModel);

        /// <summary>
        /// Backing field for IsExpanded; it is tree display state only and feeds no calculation.
        /// </summary>
        private bool _isExpanded;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Отворен ли е клонът", Description = "Тази стойност показва дали клонът е отворен.", GroupName = "Дървовидна структура"), ]
        public override bool IsExpanded
        {
            get => _isExpanded;
            // Raises IsExpanded alone; expanding or collapsing the row never touches a price, so
            // RaiseResults is not needed here.
            set => SetProperty(ref _isExpanded, value);
        }

        /// <summary>
        /// The Items getter always returns null and the setter discards what it is given, so this
        /// row never holds children. The XmlArrayItem attributes name the element types
        /// XmlSerializer accepts in an Items array: RowModel, CloneModel, FlatRowModel and
        /// EmptyRowModel.
        /// </summary>
        [XmlArrayItem(type: typeof(RowModel))]
        [XmlArrayItem(type: typeof(CloneModel))]
        [XmlArrayItem(type: typeof(FlatRowModel))]
        [XmlArrayItem(type: typeof(EmptyRowModel))]
        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Редове", Description = "Редове на сметката.", GroupName = "Дървовидна структура"), ]
        public override ObservableCollection<RowBase> Items { get => null; set { } }

        /// <inheritdoc/>
        [DisplayName("Основание")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Основание", Description = "Основанието, което показва от къде е взет анализа на позицията.", GroupName = "Параметри"), ]
        public override string Code
        {
            // The code is owned by the analysis, not by the row, so reading it depends on an
            // analysis being present.
            get
            {
                // A row without an analysis reports an empty code instead of throwing a null
                // reference exception.
                if (RowAnalisys is null)
                    return string.Empty;

                // Reads straight from the analysis each time, so a change made directly on the
                // analysis shows here on the next read, but no notification is raised for it from
                // this class.
                return RowAnalisys.Code;
            }
            // Writes through to the analysis object, so any other holder of the same AnalysisModel
            // instance also sees the new code.
            set
            {
                // Without an analysis the value has nowhere to go: it is dropped silently and no
                // change notification is raised.
                if (RowAnalisys is null)
                    return;

                // Only the analysis's Code is changed; the RowAnalisys property itself keeps the
                // same reference and is not announced.
                RowAnalisys.Code = value;
                // Only Code is announced. PathCode is not affected because it derives from Path
                // and the numeration settings, not from Code.
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Backing field for RowName, the free-text description of the line; no calculation reads
        /// it.
        /// </summary>
        private string rowName;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Описание", Description = "Описание на реда или клона.", GroupName = "Параметри"), ]
        public override string RowName
        {
            get => rowName;
            // A plain change-notifying setter with no side effects on prices.
            set => SetProperty(ref rowName, value);
        }

        /// <summary>
        /// Backing field for RowDimension, the unit of measure shown beside Quantity. No
        /// calculation uses it, and RaiseAll does not re-announce it.
        /// </summary>
        private string rowDimension;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Мярка", Description = "Мярка а позицията.", GroupName = "Параметри"), ]
        public override string RowDimension
        {
            get => rowDimension;
            // Plain setter; changing the unit of measure does not convert or rescale Quantity.
            set => SetProperty(ref rowDimension, value);
        }
        /// <summary>
        /// Backing field for Quantity. It holds the value already rounded by the setter, and null
        /// means no quantity has been entered.
        /// </summary>
        private double? quantity;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Количество", Description = "Количеството на позицията.", GroupName = "Параметри"), ]
        public override double? Quantity
        {
            get
            {
                // A missing quantity reads as 0. Without this, every Quantity-based figure would
                // turn null through lifted double? arithmetic; with it, the figures are computed
                // with zero instead.
                if (quantity is null)
                    return 0;

                // Rounds again on read; for values that came in through the setter this repeats
                // the rounding that was already applied.
                return MathHelper.RoundQuantity(quantity);
            }
            // The value is rounded before it reaches SetProperty, so only the rounded number is
            // compared and stored. RaiseResults is passed as SetProperty's onChanged argument
            // because every Direct*, Additional*, profit, time and total getter reads Quantity.
            set => SetProperty(ref quantity, MathHelper.RoundQuantity(value), RaiseResults);
        }

        /// <summary>
        /// Backing field for RowAnalisys. The analysis supplies the code, the unit prices for each
        /// resource kind, the execution time, the unit price figures and the additional values, so
        /// while it is null nearly every figure below reads as 0.
        /// </summary>
        private AnalysisModel rowAnalysis;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Анализ", Description = "Анализ на позицията.", GroupName = "Параметри"), ]
        public override AnalysisModel RowAnalisys
        {
            // Returns the analysis reference itself, not a copy; callers that edit it change the
            // row's figures without any notification from this class.
            get => rowAnalysis;
            // RaiseAll is passed as SetProperty's onChanged argument, so replacing the analysis
            // also refreshes the derived prices, Code and Indicator in bound views.
            set => SetProperty(ref rowAnalysis, value, RaiseAll);
        }

        /// <summary>
        /// Backing field for Flag, a marker set from outside; no getter in this class reads it.
        /// </summary>
        private RowFlag flag;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Флаг", Description = "Флаг на позицията.", GroupName = "Параметри"), ]
        public override RowFlag Flag
        {
            get => flag;
            // Plain setter; changing the flag does not touch FlagMessage, so the two must be set
            // separately.
            set => SetProperty(ref flag, value);
        }

        /// <summary>
        /// Backing field for FlagMessage, the text that goes with Flag.
        /// </summary>
        private string flagMessage;

        /// <inheritdoc/>
        [System.ComponentModel.DataAnnotations.Display(Name = "Флаг съобщение", Description = "Показва съобщението на флага, често предупреждение или грешка.", GroupName = "Параметри"), ]
        public override string FlagMessage
        {
            get => flagMessage;
            // Plain setter; an empty or null message is stored as given.
            set => SetProperty(ref flagMessage, value);
        }

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Начисления", Description = "Начисленията на позицията.", GroupName = "Параметри"), ]
        public override AdditionalValuesModel AdditionalValues
        {
            // The additional values live on the analysis, which is why this property is XmlIgnore
            // here and acts only as a pass-through.
            get
            {
                // No analysis means no additional values. The Unit* additional getters, UnitProfit
                // and the profit getters test for this null and fall back to 0.
                if (RowAnalisys is null)
                    return null;

                // Returns the analysis's own object, so edits made to it in place alter this row's
                // additional prices and profits without raising anything.
                return RowAnalisys.AdditionalValues;
            }
            set
            {
                // Without an analysis the assignment is dropped and nothing is raised.
                if (RowAnalisys is null)
                    return;

                // An analysis marked as having its own additional values keeps them. The
                // assignment is ignored and nothing is raised, so incoming values cannot overwrite
                // the analysis's custom ones.
                if (RowAnalisys.HaveCustomAdditionalVales)
                    return;


                // AdditionalValues is written only after both guards have passed: an analysis
                // exists and it does not hold custom values.
                RowAnalisys.AdditionalValues = value;
                // The property is announced before the results, so a view that rebinds to the new
                // AdditionalValues object does so before the figures built from it refresh.
                OnPropertyChanged(nameof(AdditionalValues));
                // Unit additional prices, the per-resource profits, UnitProfit, Profit and the
                // totals all read AdditionalValues, so they are re-announced together after the
                // change.
                RaiseResults();
            }
        }

        /// <summary>
        /// Backing field for NumerationModel, the settings PathCode uses to convert Path. The
        /// property is XmlIgnore, so these settings are not saved with the row and must be assigned
        /// again after it is deserialized.
        /// </summary>
        private NumerationModel _numerationModel;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Номерация", Description = "Настройки на номерацията.", GroupName = "Параметри"), ]
        public override NumerationModel NumerationModel
        {
            get => _numerationModel;
            set
            {
                // Stored before PathCode is announced, so the PathCode getter already converts
                // with the new settings.
                SetProperty(ref _numerationModel, value);
                // PathCode depends on these settings and is raised explicitly here; RaiseResults
                // then announces it once more, together with every price.
                OnPropertyChanged(nameof(PathCode));
                // RaiseResults is called even when the same settings object is assigned again,
                // because nothing here compares the old and new values before calling it.
                RaiseResults();
            }
        }

        /// <inheritdoc/>
        public override IndicatorType Indicator
        {
            // Derived on every read and never stored. RaiseAll announces it but RaiseResults does
            // not, so a change to the analysis's custom-values flag shows only after RaiseAll.
            get
            {
                // A row with no analysis never shows the custom-values marker.
                if (RowAnalisys is null)
                    return IndicatorType.None;

                // The same HaveCustomAdditionalVales flag makes the AdditionalValues setter ignore
                // assignments, so the marker shows exactly the rows that keep their own additional
                // values.
                if (RowAnalisys.HaveCustomAdditionalVales is false)
                    return IndicatorType.None;

                // For example, an analysis with HaveCustomAdditionalVales set to true gives
                // CustomValuesIndicator; once it is set to false, the next read returns
                // NoIndicator.
                return IndicatorType.DiferentAdditionalValues;
            }
        }

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи", Description = "Единични преки разходи за позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectPrice => RowAnalisys?.DirectPrice ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за труд", Description = "Единични преки разходи за труд на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectWorkPrice => RowAnalisys?.DirectPriceForWork ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за материали", Description = "Единични преки разходи за материали на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectMaterialPrice => RowAnalisys?.DirectPriceForMaterial ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за механизация", Description = "Единични преки разходи за механизация на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectMechanizationPrice => RowAnalisys?.DirectPriceForMechanization ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси Тип 01", Description = "Единични преки разходи за ресурси Тип 01 на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectCustomResource01Price => RowAnalisys?.DirectPriceForCustomResource01 ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси Тип 02", Description = "Единични преки разходи за ресурси Тип 02 на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectCustomResource02Price => RowAnalisys?.DirectPriceForCustomResource02 ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси Тип 03", Description = "Единични преки разходи за ресурси Тип 03 на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectCustomResource03Price => RowAnalisys?.DirectPriceForCustomResource03 ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси Тип 04", Description = "Единични преки разходи за ресурси Тип 04 на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectCustomResource04Price => RowAnalisys?.DirectPriceForCustomResource04 ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси Тип 05", Description = "Единични преки разходи за ресурси Тип 05 на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectCustomResource05Price => RowAnalisys?.DirectPriceForCustomResource05 ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични преки разходи за ресурси тип Други", Description = "Единични преки разходи за ресурси тип Други на позицията.", GroupName = "Преки единични разходи"), ]
        public override double? UnitDirectOtherPrice => RowAnalisys?.DirectPriceForOther ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи", Description = "Преки разходи за цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectPrice => RowCalculator.CalculateDirectPrice(
                DirectWorkPrice.GetValueOrDefault(),
                DirectMaterialPrice.GetValueOrDefault(),
                DirectMechanizationPrice.GetValueOrDefault(),
                DirectCustomResource01Price.GetValueOrDefault(),
                DirectCustomResource02Price.GetValueOrDefault(),
                DirectCustomResource03Price.GetValueOrDefault(),
                DirectCustomResource04Price.GetValueOrDefault(),
                DirectCustomResource05Price.GetValueOrDefault(),
                DirectOtherPrice.GetValueOrDefault()
                );

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за труд", Description = "Преки разходи за труд на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectWorkPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectWorkPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за материали", Description = "Преки разходи за материали на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectMaterialPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectMaterialPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за механизация", Description = "Преки разходи за механизация на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectMechanizationPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectMechanizationPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси Тип 01", Description = "Преки разходи за ресурси Тип 01 на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectCustomResource01Price => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource01Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси Тип 02", Description = "Преки разходи за ресурси Тип 02 на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectCustomResource02Price => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource02Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси Тип 03", Description = "Преки разходи за ресурси Тип 03 на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectCustomResource03Price => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource03Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси Тип 04", Description = "Преки разходи за ресурси Тип 04 на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectCustomResource04Price => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource04Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси Тип 05", Description = "Преки разходи за ресурси Тип 05 на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectCustomResource05Price => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource05Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Преки разходи за ресурси тип Други", Description = "Преки разходи за ресурси тип Други на цялата позиция или клон.", GroupName = "Преки разходи"), ]
        public override double? DirectOtherPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectOtherPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [DisplayName("Нвр")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Нвр", Description = "Норма време на позицията.", GroupName = "Разход на време"), ]
        public override double? UnitExecutionTime
        {
            // The norm time per unit comes only from the analysis and reads 0 without one.
            // TotalExecutionTime passes it, together with Quantity, to RowCalculator, and
            // ExecutionDays is derived from that total.
            get => RowAnalisys?.ExecutionTime ?? 0.0;
            // Assignments are accepted and discarded; the value read back always comes from the
            // analysis.
            set
            {
            }
        }

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "НИ", Description = "Норма изработка за 8 часа.", GroupName = "Разход на време"), ]
        public override double? UnitsPer8h => RowAnalisys?.UnitsPer8h ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Ч.Ч.", Description = "Човеко часове на позицията или клона.", GroupName = "Разход на време"), ]
        public override double? TotalExecutionTime => RowCalculator.CalculateTotalExecutionTime(UnitExecutionTime, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Ч.Д.", Description = "Човеко дни на позицията или реда.", GroupName = "Разход на време"), ]
        public override double? ExecutionDays => RowCalculator.CalculateTotalExecutionDays(TotalExecutionTime);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи", Description = "Единични допълнителни разходи на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalPrice => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPrice;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за труд", Description = "Единични допълнителни разходи за труд на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalWorkPrice => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForWork;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за материали", Description = "Единични допълнителни разходи за материали на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalMaterialPrice => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForMaterial;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за механизация", Description = "Единични допълнителни разходи за механизация на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalMechanizationPrice => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForMechanization;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси Тип 01", Description = "Единични допълнителни разходи за ресурси Тип 01 на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalCustomResource01Price => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForCustomResource01;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси Тип 02", Description = "Единични допълнителни разходи за ресурси Тип 02 на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalCustomResource02Price => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForCustomResource02;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси Тип 03", Description = "Единични допълнителни разходи за ресурси Тип 03 на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalCustomResource03Price => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForCustomResource03;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси Тип 04", Description = "Единични допълнителни разходи за ресурси Тип 04 на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalCustomResource04Price => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForCustomResource04;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси Тип 05", Description = "Единични допълнителни разходи за ресурси Тип 05 на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalCustomResource05Price => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForCustomResource05;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единични допълнителни разходи за ресурси тип Други", Description = "Единични допълнителни разходи за ресурси тип Други на позицията.", GroupName = "Единични допълнителни разходи"), ]
        public override double? UnitAdditionalOtherPrice => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.AdditionalPriceForOther;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи", Description = "Допълнителни разходи на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalPrice => RowCalculator.CalculateAdditionalPrice(
                AdditionalWorkPrice.GetValueOrDefault(),
                AdditionalMaterialPrice.GetValueOrDefault(),
                AdditionalMechanizationPrice.GetValueOrDefault(),
                AdditionalCustomResource01Price.GetValueOrDefault(),
                AdditionalCustomResource02Price.GetValueOrDefault(),
                AdditionalCustomResource03Price.GetValueOrDefault(),
                AdditionalCustomResource04Price.GetValueOrDefault(),
                AdditionalCustomResource05Price.GetValueOrDefault(),
                AdditionalOtherPrice.GetValueOrDefault()
                );

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за турд", Description = "Допълнителни разходи за труд на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalWorkPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalWorkPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за материали", Description = "Допълнителни разходи за материали на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalMaterialPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMaterialPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за механизация", Description = "Допълнителни разходи за механизация на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalMechanizationPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMechanizationPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси Тип 01", Description = "Допълнителни разходи за ресурси Тип 01 на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalCustomResource01Price => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource01Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси Тип 02", Description = "Допълнителни разходи за ресурси Тип 02 на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalCustomResource02Price => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource02Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси Тип 03", Description = "Допълнителни разходи за ресурси Тип 03 на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalCustomResource03Price => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource03Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси Тип 04", Description = "Допълнителни разходи за ресурси Тип 04 на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalCustomResource04Price => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource04Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси Тип 05", Description = "Допълнителни разходи за ресурси Тип 05 на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalCustomResource05Price => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource05Price, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Допълнителни разходи за ресурси тип Други", Description = "Допълнителни разходи за ресурси тип Други на позицията или клона.", GroupName = "Допълнителни разходи"), ]
        public override double? AdditionalOtherPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalOtherPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за труд за цялата позиция", Description = "Печалба за ресурсите тип Труд за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? WorkProfit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectWorkPrice * AdditionalValues.Profit.DirectWorkProfit) + (AdditionalWorkPrice * AdditionalValues.Profit.AdditionalWorkProfit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за труд с печалба", Description = "Общо за ресурси Тип Труд за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalWorkPrice => (DirectWorkPrice + AdditionalWorkPrice) + WorkProfit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за материалите за цялата позиция", Description = "Печалба за ресурсите тип Материали за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? MaterialProfit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectMaterialPrice * AdditionalValues.Profit.DirectMaterialProfit) + (AdditionalMaterialPrice * AdditionalValues.Profit.AdditionalMaterialProfit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип Материали с печалба", Description = "Общо за ресурси Тип Материали за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalMaterialPrice => (DirectMaterialPrice + AdditionalMaterialPrice) + MaterialProfit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за механизацията за цялата позиция", Description = "Печалба за ресурсите тип Механизация за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? MechanizationProfit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectMechanizationPrice * AdditionalValues.Profit.DirectMechanizationProfit) + (AdditionalMechanizationPrice * AdditionalValues.Profit.AdditionalMechanizationProfit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за механизацията с печалба", Description = "Общо за ресурси Тип Механизация за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalMechanizationPrice => (DirectMechanizationPrice + AdditionalMechanizationPrice) + MechanizationProfit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за ресурси Тип 01 за цялата позиция", Description = "Общо печалба за ресурси Тип 01 за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? CustomResource01Profit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectCustomResource01Price * AdditionalValues.Profit.DirectCustomResource01Profit) + (AdditionalCustomResource01Price * AdditionalValues.Profit.AdditionalCustomResource01Profit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип 01 с печалба", Description = "Общо за ресурси Тип 01 за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalCustomResource01 => (DirectCustomResource01Price + AdditionalCustomResource01Price) + CustomResource01Profit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за ресурси Тип 02 за цялата позиция", Description = "Общо печалба за ресурси Тип 02 за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? CustomResource02Profit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectCustomResource02Price * AdditionalValues.Profit.DirectCustomResource02Profit) + (AdditionalCustomResource02Price * AdditionalValues.Profit.AdditionalCustomResource02Profit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип 02 с печалба", Description = "Общо за ресурси Тип 02 за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalCustomResource02 => (DirectCustomResource02Price + AdditionalCustomResource02Price) + CustomResource02Profit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за ресурси Тип 03 за цялата позиция", Description = "Общо печалба за ресурси Тип 03 за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? CustomResource03Profit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectCustomResource03Price * AdditionalValues.Profit.DirectCustomResource03Profit) + (AdditionalCustomResource03Price * AdditionalValues.Profit.AdditionalCustomResource03Profit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип 03 с печалба", Description = "Общо за ресурси Тип 03 за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalCustomResource03 => (DirectCustomResource03Price + AdditionalCustomResource03Price) + CustomResource03Profit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за ресурси Тип 04 за цялата позиция", Description = "Общо печалба за ресурси Тип 04 за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? CustomResource04Profit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectCustomResource04Price * AdditionalValues.Profit.DirectCustomResource04Profit) + (AdditionalCustomResource04Price * AdditionalValues.Profit.AdditionalCustomResource04Profit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип 04 с печалба", Description = "Общо за ресурси Тип 04 за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalCustomResource04 => (DirectCustomResource04Price + AdditionalCustomResource04Price) + CustomResource04Profit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за ресурси Тип 05 за цялата позиция", Description = "Общо печалба за ресурси Тип 05 за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? CustomResource05Profit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectCustomResource05Price * AdditionalValues.Profit.DirectCustomResource05Profit) + (AdditionalCustomResource05Price * AdditionalValues.Profit.AdditionalCustomResource05Profit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за ресурси Тип 05 с печалба", Description = "Общо за ресурси Тип 05 за цялата позиция с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalCustomResource05 => (DirectCustomResource05Price + AdditionalCustomResource05Price) + CustomResource05Profit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за други за цялата позиция", Description = "Печалба за ресурсите тип Други за цялата позиция.", GroupName = "Крайни стойности"), ]
        public override double? OthersProfit
            => AdditionalValues is null ? 0.0 : AdditionalValues.Profit is null ? 0.0 :
            (DirectOtherPrice * AdditionalValues.Profit.DirectOtherProfit) + (AdditionalOtherPrice * AdditionalValues.Profit.AdditionalOtherProfit);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо за други с печалба", Description = "Общо за ресурсите тип Други с печалба за цялата позиция или клон.", GroupName = "Крайни стойности"), ]
        public override double? TotalOthersPrice => (DirectOtherPrice + AdditionalOtherPrice) + OthersProfit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единична цена", Description = "Единична цена за реда без включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? UnitPrice => RowAnalisys?.UnitPrice ?? 0.0;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба за единична цена", Description = "Печалбата от единичната цена.", GroupName = "Крайни стойности"), ]
        public override double? UnitProfit => (AdditionalValues is null || RowAnalisys is null) ? 0.0 : RowAnalisys.UnitProfit;

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Единична цена с печалба", Description = "Единична стойност за реда с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? UnitPriceWithProfitRate
        {
            // The unit price with profit is taken whole from the analysis, as are UnitPrice and
            // UnitProfit, and is not rebuilt from the per-resource totals. TotalPriceWithProfit
            // passes it with Quantity to RowCalculator. DirectPrice and AdditionalPrice pass each
            // part through GetValueOrDefault, so a null part counts as 0. The Total* and *Profit
            // getters use lifted double? arithmetic instead, where a single null operand makes the
            // whole result null.
            get => RowAnalisys?.UnitPriceWithProfit ?? 0.0;
            // As with UnitExecutionTime, writes have no effect and the analysis stays the only
            // source of this value.
            set { }
        }

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо без печалба", Description = "Крайната стойност за реда или клона без включена печалба", GroupName = "Крайни стойности"), ]
        public override double? TotalPrice => RowCalculator.CalculateTotalPrice(UnitPrice, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [DisplayName("Печалба")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Печалба", Description = "Печалбата на крайната стойност за реда или клона.", GroupName = "Крайни стойности"), ]
        public override double? Profit => AdditionalValues is null ? 0.0 : RowCalculator.CalculateProfit(UnitProfit, Quantity);

        /// <inheritdoc/>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Общо с печалба", Description = "Крайната стойност за реда или клона с включена печалба.", GroupName = "Крайни стойности"), ]
        public override double? TotalPriceWithProfit => RowCalculator.CalculateTotalPriceWothProfit(UnitPriceWithProfitRate, Quantity);



        /// <inheritdoc/>
        public RowModel() : base() { }

        /// <inheritdoc/>
        public override void RaiseAll()
        {
            // Announces the stored and tree properties that RaiseResults leaves out. RowDimension,
            // Quantity, IsExpanded, RowAnalisys, NumerationModel and AdditionalValues are not in
            // this list, so they are refreshed only by their own setters.
            OnPropertysChanged(
                                nameof(Items),
                                "Parent",
                                nameof(Path),
                                nameof(Code),
                                nameof(RowName),
                                nameof(Flag),
                                nameof(FlagMessage),
                                nameof(Indicator)
                              );

            // The computed figures are announced after the identity properties, so one call to
            // RaiseAll refreshes every displayed value that depends on the analysis, the quantity
            // or the path.
            RaiseResults();
        }

        /// <inheritdoc/>
        public override void RaiseResults()
        {
            // Every computed property has to be named here, because none of them has a backing
            // field that could raise its own change; a derived property left out of this list
            // stays stale in bound views. Worked chain for labour: if RowCalculator gives
            // DirectWorkPrice 50 and AdditionalWorkPrice 10, with both work profit rates at 0.1,
            // then WorkProfit = 50*0.1 + 10*0.1 = 6 and TotalWorkPrice = 50 + 10 + 6 = 66.
            OnPropertysChanged(
                                nameof(PathCode),
                                nameof(UnitDirectPrice),
                                nameof(UnitDirectWorkPrice),
                                nameof(UnitDirectMaterialPrice),
                                nameof(UnitDirectMechanizationPrice),
                                nameof(UnitDirectCustomResource01Price),
                                nameof(UnitDirectCustomResource02Price),
                                nameof(UnitDirectCustomResource03Price),
                                nameof(UnitDirectCustomResource04Price),
                                nameof(UnitDirectCustomResource05Price),
                                nameof(UnitDirectOtherPrice),

                                nameof(DirectPrice),
                                nameof(DirectWorkPrice),
                                nameof(DirectMaterialPrice),
                                nameof(DirectMechanizationPrice),
                                nameof(DirectCustomResource01Price),
                                nameof(DirectCustomResource02Price),
                                nameof(DirectCustomResource03Price),
                                nameof(DirectCustomResource04Price),
                                nameof(DirectCustomResource05Price),
                                nameof(DirectOtherPrice),

                                nameof(UnitExecutionTime),
                                nameof(UnitsPer8h),
                                nameof(TotalExecutionTime),
                                nameof(ExecutionDays),

                                nameof(UnitAdditionalPrice),
                                nameof(UnitAdditionalWorkPrice),
                                nameof(UnitAdditionalMaterialPrice),
                                nameof(UnitAdditionalMechanizationPrice),
                                nameof(UnitAdditionalCustomResource01Price),
                                nameof(UnitAdditionalCustomResource02Price),
                                nameof(UnitAdditionalCustomResource03Price),
                                nameof(UnitAdditionalCustomResource04Price),
                                nameof(UnitAdditionalCustomResource05Price),
                                nameof(UnitAdditionalOtherPrice),

                                nameof(AdditionalPrice),
                                nameof(AdditionalWorkPrice),
                                nameof(AdditionalMaterialPrice),
                                nameof(AdditionalMechanizationPrice),
                                nameof(AdditionalCustomResource01Price),
                                nameof(AdditionalCustomResource02Price),
                                nameof(AdditionalCustomResource03Price),
                                nameof(AdditionalCustomResource04Price),
                                nameof(AdditionalCustomResource05Price),
                                nameof(AdditionalOtherPrice),

                                nameof(WorkProfit),
                                nameof(TotalWorkPrice),
                                nameof(MaterialProfit),
                                nameof(TotalMaterialPrice),
                                nameof(MechanizationProfit),
                                nameof(TotalMechanizationPrice),
                                nameof(CustomResource01Profit),
                                nameof(TotalCustomResource01),
                                nameof(CustomResource02Profit),
                                nameof(TotalCustomResource02),
                                nameof(CustomResource03Profit),
                                nameof(TotalCustomResource03),
                                nameof(CustomResource04Profit),
                                nameof(TotalCustomResource04),
                                nameof(CustomResource05Profit),
                                nameof(TotalCustomResource05),
                                nameof(OthersProfit),
                                nameof(TotalOthersPrice),
                                nameof(UnitProfit),
                                nameof(Profit),

                                nameof(UnitPrice),
                                nameof(UnitPriceWithProfitRate),
                                nameof(TotalPrice),
                                nameof(TotalPriceWithProfit)
                              );
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            // Object initializers run in the order written. AdditionalValues comes after
            // RowAnalisys because its setter writes into the analysis and ignores the value while
            // there is none, or while the cloned analysis reports custom values. The analysis goes
            // through its own CloneThis instead of being assigned by reference. Path, IsExpanded
            // and NumerationModel are not assigned, so a caller placing the copy in a tree must
            // set them. Quantity passes through its setter and is rounded again.
            return new RowModel()
            {
                Code = Code,
                RowName = RowName,
                RowDimension = RowDimension,
                Quantity = Quantity,

                Flag = Flag,
                FlagMessage = FlagMessage,

                RowAnalisys = RowAnalisys?.CloneThis(),
                AdditionalValues = AdditionalValues?.CloneThis(),

                IsBookmark = IsBookmark,
                Notes = Notes,
                ExportNotes = ExportNotes
            };
        }

        /// <summary>
        /// Клонира реда и вика <see cref="Clone"/>.
        /// </summary>
        /// <returns></returns>
        public RowModel CloneThis() => (RowModel)Clone();
    }
}
