/*
 * Represents one priced position, a leaf of the estimate tree, whose figures all come from its
 * attached AnalysisModel and its Quantity. Almost every numeric property is computed when read.
 * Unit values are taken from RowAnalisys, or 0 when there is none, and whole-position values scale
 * them by Quantity through RowCalculator. Profit per resource type combines the analysis' direct
 * and additional unit prices with the rates in AdditionalValues.Profit through AnalysisCalculator.
 * The results keep no state, so the setters of their inputs (Quantity, AdditionalValues,
 * NumerationModel) call RaiseResults to make bound views read every result again. Path and
 * NumerationModel together produce PathCode, and Clone builds a new row with the same Guid and a
 * cloned analysis.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace PEModel
{
    // Лист
    /// <summary>
    /// Позиция в сметка
    /// </summary>
    [Serializable]
    public class RowModel : RowBase
    {
        /// <summary>
        /// Backing field for Path. It stays null until the row is given a place in the tree,
        /// because neither the constructor nor Clone sets it.
        /// </summary>
        string _path;
        /// <summary>
        /// Пътя на реда в дървовидната структура
        /// </summary>
        [Display(Name = "Път",
                 Description = "Пътят на позицията показва, къде се намира в дървовиднат структура. За пример 5.1.2.",
                 GroupName = "Дървовидна структура")]
        public override string Path
        {
            get
            {
                // Returns the stored path as it was assigned. The numbering shown to the user is
                // produced separately by PathCode.
                return _path;
            }
            set
            {
                // The new path is stored first, so UpdatePaths and the PathCode getter both read
                // the new value and not the old one.
                SetProperty(ref _path, value);

                // UpdatePaths belongs to RowBase. It runs on every assignment, even when the value
                // did not change, because this call does not depend on what SetProperty did.
                UpdatePaths();

                // PathCode has no backing field and is derived from Path, so it is announced here
                // by hand. Without this line a bound column would keep showing the old number
                // after the row moves.
                OnPropertyChanged(nameof(PathCode));
            }
        }

        /// <summary>
        /// Номерация на реда
        /// </summary>
        [Display(Name = "Основание",
                 Description = "Основанието, което показва от къде е взет анализа на позицията.",
                 GroupName = "Дървовидна структура")]
        public override string PathCode
        {
            get
            {
                // The result depends on both Path and NumerationModel, which is why the setters of
                // both properties raise PathCode. NumerationModel is null on a new row until it is
                // assigned, and the conversion of that case is left to
                // NumerationHelper.SafeConvertCode.
                return NumerationHelper.SafeConvertCode(Path, NumerationModel);
            }
        }

        /// <summary>
        /// Backing field for IsExpanded. It only holds tree view state and plays no part in
        /// pricing.
        /// </summary>
        bool _isExpanded;
        /// <summary>
        /// Отворена ли е позицията под структура формата на дърво
        /// </summary>
        [Display(Name = "Отворен ли е клонът",
                 Description = "Тази стойност показва дали клонът е отворен.",
                 GroupName = "Дървовидна структура")]
        public override bool IsExpanded
        {
            get { return _isExpanded; }
            // Stores and notifies only. Nothing in this class reads IsExpanded, and neither
            // RaiseAll nor Clone includes it, so a cloned row starts collapsed.
            set { SetProperty(ref _isExpanded, value); }
        }
        /// <summary>
        /// Подредове на реда. За позиция винаги няма такива
        /// </summary>
        [Display(Name = "Редове",
                 Description = "Редове на сметката.",
                 GroupName = "Дървовидна структура")]
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
        public override ObservableCollection<RowBase> Items
        {
            // A position is a leaf, so this getter always returns null and callers walking the
            // tree must read null Items as "no children". The XmlArrayItem attributes list the
            // element types that the serializer accepts under this member.
            get { return null; }
            // Every assignment is discarded, so the getter stays null whatever is handed to it.
            set { }
        }
        /// <summary>
        /// Код на реда. Бланков номер
        /// </summary>
        [DisplayName("Основание")]
        [Display(Name = "Основание",
                 Description = "Основанието, което показва от къде е взет анализа на позицията.",
                 GroupName = "Параметри")]
        public override string Code
        {
            get
            {
                // The code is stored on the analysis, not on the row. Without an analysis there is
                // nothing to read, so an empty string is returned instead of null.
                if (RowAnalisys == null)
                {
                    return string.Empty;
                }

                return RowAnalisys.Code;
            }
            set
            {
                // With no analysis the new code has nowhere to go.
                if (RowAnalisys == null)
                {
                    // The write is dropped silently and no change is announced, so a code entered
                    // before an analysis is attached is lost.
                    return;
                }

                // Writes into the RowAnalisys object itself, so anything else holding the same
                // AnalysisModel instance sees the new code as well.
                RowAnalisys.Code = value;

                // The notification comes only after the analysis has been updated, so a view that
                // reads Code in response gets the new value.
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Backing field for RowName, the row's free-text description.
        /// </summary>
        string rowName;
        /// <summary>
        /// Описание на реда
        /// </summary>
        [Display(Name = "Описание",
                 Description = "Описание на реда или клона.",
                 GroupName = "Параметри")]
        public override string RowName
        {
            get { return rowName; }
            // Plain stored value with notification. No price or total reads it, so there is no
            // call to RaiseResults.
            set { SetProperty(ref rowName, value); }
        }

        /// <summary>
        /// Backing field for RowDimension, the unit of measure shown next to the quantity.
        /// </summary>
        string rowDimension;
        /// <summary>
        /// Мярка на реда
        /// </summary>
        [Display(Name = "Мярка",
                 Description = "Мярка а позицията.",
                 GroupName = "Параметри")]
        public override string RowDimension
        {
            get { return rowDimension; }
            // Stored and announced only. Like RowName it does not enter any calculation here, and
            // it is not among the names announced by RaiseAll.
            set { SetProperty(ref rowDimension, value); }
        }

        /// <summary>
        /// Backing field for Quantity. Null means no quantity was entered, but readers of Quantity
        /// never see that null.
        /// </summary>
        double? quantity;
        /// <summary>
        /// Количество на реда
        /// </summary>
        [Display(Name = "Количество",
                 Description = "Количеството на позицията.",
                 GroupName = "Параметри")]
        public override double? Quantity
        {
            get
            {
                // A missing quantity reads as 0. Every scaled result therefore gets 0 as its
                // quantity argument: for example, a row with a unit direct work price of 12.5 and
                // no quantity calls CalculateSubDirectPrice(12.5, 0).
                if (quantity == null)
                    return 0;

                // Returns the value already rounded by the setter, so reads and writes agree on
                // the stored precision.
                return quantity;
            }
            set
            {
                // The value goes through MathHelper.RoundQuantity before it is stored, so the
                // stored quantity is always the rounded one. RaiseResults is handed to SetProperty
                // as a follow-up so all scaled totals are announced after a quantity edit.
                SetProperty(ref quantity, MathHelper.RoundQuantity(value), RaiseResults);
            }
        }

        /// <summary>
        /// Backing field for the analysis. Every unit price, execution time, code and set of
        /// additional values on this row is read through it.
        /// </summary>
        AnalysisModel rowAnalysis;
        /// <summary>
        /// Анализ на реда. Където влизат количествата на ресурсите
        /// </summary>
        [Display(Name = "Анализ",
                 Description = "Анализ на позицията.",
                 GroupName = "Параметри")]
        public override AnalysisModel RowAnalisys
        {
            get { return rowAnalysis; }
            // This setter announces only RowAnalisys itself and does not call RaiseResults. After
            // the analysis is replaced, RaiseResults or RaiseAll has to be called for the computed
            // columns, Code and Indicator to refresh.
            set { SetProperty(ref rowAnalysis, value); }
        }

        /// <summary>
        /// Backing field for Flag.
        /// </summary>
        private RowFlag flag;
        /// <summary>
        /// Flag is a plain stored value with notification. Together with FlagMessage it is copied
        /// by Clone and announced by RaiseAll, and nothing in this class computes it.
        /// </summary>
        [Display(Name = "Флаг",
                 Description = "Флаг на позицията.",
                 GroupName = "Параметри")]
        public override RowFlag Flag
        {
            get
            {
                return flag;
            }
            set
            {
                SetProperty(ref flag, value);
            }
        }
        /// <summary>
        /// Backing field for FlagMessage, the text that goes with Flag.
        /// </summary>
        string flagMessage;
        /// <summary>
        /// Дали реда има съобщениме. Грешка или предупреждение
        /// </summary>
        [Display(Name = "Флаг съобщение",
                 Description = "Показва съобщението на флага, често предупреждение или грешка.",
                 GroupName = "Параметри")]
        public override string FlagMessage
        {
            get { return flagMessage; }
            // Stored as given, and null is allowed. It is not validated against Flag, so the two
            // can disagree if only one of them is set.
            set { SetProperty(ref flagMessage, value); }
        }


        /// <summary>
        /// Допълнителни начисления на реда Допълнителни разходи. Допълнителна печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Начисления",
                 Description = "Начисленията на позицията.",
                 GroupName = "Параметри")]
        public override AdditionalValuesModel AdditionalValues
        {
            get
            {
                // The row keeps no additional values of its own. It exposes those of the analysis,
                // which is also why the property is marked XmlIgnore.
                if (RowAnalisys == null)
                {
                    // Every UnitAdditional*, UnitProfit, Profit and per-type profit getter tests
                    // for this null, so a row without an analysis reports 0 for all of them.
                    return null;
                }

                // Returns the analysis' own instance and not a copy, so changes made through the
                // returned object change the analysis directly.
                return RowAnalisys.AdditionalValues;
            }
            set
            {
                // Without an analysis there is no place to store the values.
                if (RowAnalisys == null)
                {
                    // The write is dropped silently, with no notification and no recalculation.
                    return;
                }

                // When the analysis carries its own custom additional values, an incoming set is
                // ignored without notification. A hand-adjusted analysis therefore cannot be
                // overwritten through the row, and the same flag turns Indicator into
                // DiferentAdditionalValues.
                if (RowAnalisys.HaveCustomAdditionalVales)
                {
                    return;
                }

                // Stores the values in the analysis, not in the row, so the analysis and this
                // property always agree.
                RowAnalisys.AdditionalValues = value;

                // Announced by hand because the row has no backing field of its own for this
                // property.
                OnPropertyChanged(nameof(AdditionalValues));

                // Every additional cost, per-type profit, unit profit and total depends on these
                // values, so all results are announced again.
                RaiseResults();
            }
        }

        /// <summary>
        /// Backing field for NumerationModel. The property is XmlIgnore, so after deserialization
        /// this stays null until it is assigned again.
        /// </summary>
        NumerationModel _numerationModel;
        /// <summary>
        /// Номерационен модел. Когато се сменя сметката, се сменя номерационния модел
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Номерация",
                 Description = "Настройки на номерацията.",
                 GroupName = "Параметри")]
        public override NumerationModel NumerationModel
        {
            get { return _numerationModel; }
            set
            {
                // Stores the numbering settings that PathCode passes to NumerationHelper together
                // with Path.
                SetProperty(ref _numerationModel, value);
                // PathCode depends on the numbering model, so it has to be announced even though
                // Path itself did not change.
                OnPropertyChanged(nameof(PathCode));
                // All computed results are announced as well. RaiseResults lists PathCode again,
                // so views receive that name twice.
                RaiseResults();
            }
        }

        public override IndicatorType Indicator
        {
            get
            {
                // No analysis, or an analysis without custom additional values, means there is no
                // adjustment to show. The test uses the same flag that makes the AdditionalValues
                // setter ignore writes.
                if (RowAnalisys == null || !RowAnalisys.HaveCustomAdditionalVales)
                    return IndicatorType.None;

                // Marks a row whose analysis carries custom additional values. Indicator is
                // announced by RaiseAll but not by RaiseResults.
                return IndicatorType.DiferentAdditionalValues;
            }
        }
        #region RowRaports
        /// <summary>
        /// Единична цена
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи",
                 Description = "Единични преки разходи за позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectPrice
        {
            get
            {
                // The ?. gives null when there is no analysis and ?? 0 turns that into 0.
                // DirectPrice does not scale this value: it is built from the nine per-type direct
                // totals, each of which scales its own unit price by Quantity.
                return RowAnalisys?.DirectPrice ?? 0;
            }
        }

        /// <summary>
        /// Единична цена Труд
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за труд",
                 Description = "Единични преки разходи за труд на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectWorkPrice
        {
            get
            {
                // Unit direct cost of work from the analysis, or 0 without one. DirectWorkPrice
                // scales it by Quantity, and WorkProfit reads the same analysis value directly.
                return RowAnalisys?.DirectPriceForWork ?? 0;
            }
        }

        /// <summary>
        /// Единична цена Материал
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за материали",
                 Description = "Единични преки разходи за материали на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectMaterialPrice
        {
            get
            {
                // Unit direct cost of materials from the analysis. It feeds DirectMaterialPrice
                // and, through that, DirectPrice and TotalMaterialPrice.
                return RowAnalisys?.DirectPriceForMaterial ?? 0;
            }
        }

        /// <summary>
        /// Единична цена Механизация
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за механизация",
                 Description = "Единични преки разходи за механизация на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectMechanizationPrice
        {
            get
            {
                // Unit direct cost of mechanization from the analysis. DirectMechanizationPrice
                // multiplies it by Quantity, and a missing analysis gives 0 all the way through.
                return RowAnalisys?.DirectPriceForMechanization ?? 0;
            }
        }

        /// <summary>
        /// Единична цена CustomResource01
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси Тип 01",
                 Description = "Единични преки разходи за ресурси Тип 01 на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectCustomResource01Price
        {
            get
            {
                // Unit direct cost of resource type 01 from the analysis. The five custom types
                // follow the same pattern, each with its own analysis member and its own scaled
                // total.
                return RowAnalisys?.DirectPriceForCustomResource01 ?? 0;
            }
        }

        /// <summary>
        /// Единична цена CustomResource02
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси Тип 02",
                 Description = "Единични преки разходи за ресурси Тип 02 на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectCustomResource02Price
        {
            get
            {
                // Unit direct cost of resource type 02. It is 0 without an analysis and feeds
                // DirectCustomResource02Price.
                return RowAnalisys?.DirectPriceForCustomResource02 ?? 0;
            }
        }

        /// <summary>
        /// Единична цена CustomResource03
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси Тип 03",
                 Description = "Единични преки разходи за ресурси Тип 03 на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectCustomResource03Price
        {
            get
            {
                // Unit direct cost of resource type 03. It is 0 without an analysis and feeds
                // DirectCustomResource03Price.
                return RowAnalisys?.DirectPriceForCustomResource03 ?? 0;
            }
        }

        /// <summary>
        /// Единична цена CustomResource04
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси Тип 04",
                 Description = "Единични преки разходи за ресурси Тип 04 на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectCustomResource04Price
        {
            get
            {
                // Unit direct cost of resource type 04. It is 0 without an analysis and feeds
                // DirectCustomResource04Price.
                return RowAnalisys?.DirectPriceForCustomResource04 ?? 0;
            }
        }

        /// <summary>
        /// Единична цена CustomResource05
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси Тип 05",
                 Description = "Единични преки разходи за ресурси Тип 05 на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectCustomResource05Price
        {
            get
            {
                // Unit direct cost of resource type 05. It is 0 without an analysis and feeds
                // DirectCustomResource05Price.
                return RowAnalisys?.DirectPriceForCustomResource05 ?? 0;
            }
        }

        /// <summary>
        /// Единична цена Други
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични преки разходи за ресурси тип Други",
                 Description = "Единични преки разходи за ресурси тип Други на позицията.",
                 GroupName = "Преки единични разходи")]
        public override double? UnitDirectOtherPrice
        {
            get
            {
                // Unit direct cost of "other" resources, the last of the nine types that
                // DirectPrice adds together through their scaled totals.
                return RowAnalisys?.DirectPriceForOther ?? 0;
            }
        }

        /// <summary>
        /// Цена
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи",
                 Description = "Преки разходи за цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectPrice
            => RowCalculator.CalculateDirectPrice(DirectWorkPrice.Value,
                                DirectMaterialPrice.Value,
                                DirectMechanizationPrice.Value,
                                DirectCustomResource01Price.Value,
                                DirectCustomResource02Price.Value,
                                DirectCustomResource03Price.Value,
                                DirectCustomResource04Price.Value,
                                DirectCustomResource05Price.Value,
                                DirectOtherPrice.Value);

        /// <summary>
        /// Цена Труд
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за труд",
                 Description = "Преки разходи за труд на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectWorkPrice
            => RowCalculator.CalculateSubDirectPrice(UnitDirectWorkPrice, Quantity);

        /// <summary>
        /// Цена Материал
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за материали",
                 Description = "Преки разходи за материали на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectMaterialPrice
            => RowCalculator.CalculateSubDirectPrice(UnitDirectMaterialPrice, Quantity);


        /// <summary>
        /// Цена Механизация
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за механизация",
                 Description = "Преки разходи за механизация на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectMechanizationPrice
            => RowCalculator.CalculateSubDirectPrice(UnitDirectMechanizationPrice, Quantity);

        /// <summary>
        /// Цена CustomResource01
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси Тип 01",
                 Description = "Преки разходи за ресурси Тип 01 на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectCustomResource01Price
            => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource01Price, Quantity);

        /// <summary>
        /// Цена CustomResource02
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси Тип 02",
                 Description = "Преки разходи за ресурси Тип 02 на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectCustomResource02Price
            => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource02Price, Quantity);

        /// <summary>
        /// Цена CustomResource03
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси Тип 03",
                 Description = "Преки разходи за ресурси Тип 03 на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectCustomResource03Price
            => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource03Price, Quantity);

        /// <summary>
        /// Цена CustomResource04
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси Тип 04",
                 Description = "Преки разходи за ресурси Тип 04 на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectCustomResource04Price
            => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource04Price, Quantity);

        /// <summary>
        /// Цена CustomResource05
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси Тип 05",
                 Description = "Преки разходи за ресурси Тип 05 на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectCustomResource05Price
            => RowCalculator.CalculateSubDirectPrice(UnitDirectCustomResource05Price, Quantity);

        /// <summary>
        /// Цена Други
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Преки разходи за ресурси тип Други",
                 Description = "Преки разходи за ресурси тип Други на цялата позиция или клон.",
                 GroupName = "Преки разходи")]
        public override double? DirectOtherPrice
            => RowCalculator.CalculateSubDirectPrice(UnitDirectOtherPrice, Quantity);

        /// <summary>
        /// Норма Време
        /// </summary>
        [XmlIgnore]
        [DisplayName("Нвр")]
        [Display(Name = "Нвр",
                 Description = "Норма време на позицията.",
                 GroupName = "Разход на време")]
        public override double? UnitExecutionTime
        {
            get
            {
                // The norm time comes from the analysis. TotalExecutionTime scales it by Quantity
                // and ExecutionDays is derived from that total, so a row without an analysis
                // passes 0 down the whole chain.
                return RowAnalisys?.ExecutionTime ?? 0;
            }
            set
            {
                // Да не могат нищо да правят, но и да не гърми програмата
            }
        }
        /// <summary>
        /// Норма изработка за 8 часа
        /// </summary>
        [XmlIgnore]
        [Display(Name = "НИ",
                 Description = "Норма изработка за 8 часа.",
                 GroupName = "Разход на време")]
        public override double? UnitsPer8h
        {
            get
            {
                // The output per eight hours is only reported here. No other result in this class
                // reads it.
                return RowAnalisys?.UnitsPer8h ?? 0;
            }
        }

        /// <summary>
        /// Човеко часове
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Ч.Ч.",
                 Description = "Човеко часове на позицията или клона.",
                 GroupName = "Разход на време")]
        public override double? TotalExecutionTime
            => RowCalculator.CalculateTotalExecutionTime(UnitExecutionTime, Quantity);

        /// <summary>
        /// Човеко дни
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Ч.Д.",
                 Description = "Човеко дни на позицията или реда.",
                 GroupName = "Разход на време")]
        public override double? ExecutionDays
            => RowCalculator.CalculateTotalExecutionDays(TotalExecutionTime);


        /// <summary>
        /// Единична Цена с допълнителни разходи 
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи",
                 Description = "Единични допълнителни разходи на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalPrice
        {
            get
            {
                // This also returns 0 when the analysis exists but has no additional values.
                // Because AdditionalValues is always null when RowAnalisys is null, the first test
                // already covers a missing analysis.
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost as held by the analysis. The row-level AdditionalPrice is
                // built from the nine per-type additional totals and not from this figure.
                return RowAnalisys.AdditionalPrice;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи Труд
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за труд",
                 Description = "Единични допълнителни разходи за труд на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalWorkPrice
        {
            get
            {
                // Same guard as the other unit additional prices: without additional values the
                // work share is 0 even if the analysis could supply a number.
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of work. AdditionalWorkPrice scales it by Quantity, and
                // WorkProfit reads the same analysis value directly.
                return RowAnalisys.AdditionalPriceForWork;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи Материал
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за материали",
                 Description = "Единични допълнителни разходи за материали на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalMaterialPrice
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of materials. It feeds AdditionalMaterialPrice and, through
                // that, AdditionalPrice and TotalMaterialPrice.
                return RowAnalisys.AdditionalPriceForMaterial;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи Механизация
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за механизация",
                 Description = "Единични допълнителни разходи за механизация на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalMechanizationPrice
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of mechanization. It is 0 when the analysis has no
                // additional values.
                return RowAnalisys.AdditionalPriceForMechanization;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи CustomResource01
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси Тип 01",
                 Description = "Единични допълнителни разходи за ресурси Тип 01 на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalCustomResource01Price
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of resource type 01. The matching total is
                // AdditionalCustomResource01Price.
                return RowAnalisys.AdditionalPriceForCustomResource01;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи CustomResource02
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси Тип 02",
                 Description = "Единични допълнителни разходи за ресурси Тип 02 на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalCustomResource02Price
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of resource type 02. The matching total is
                // AdditionalCustomResource02Price.
                return RowAnalisys.AdditionalPriceForCustomResource02;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи CustomResource03
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси Тип 03",
                 Description = "Единични допълнителни разходи за ресурси Тип 03 на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalCustomResource03Price
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of resource type 03. The matching total is
                // AdditionalCustomResource03Price.
                return RowAnalisys.AdditionalPriceForCustomResource03;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи CustomResource04
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси Тип 04",
                 Description = "Единични допълнителни разходи за ресурси Тип 04 на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalCustomResource04Price
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of resource type 04. The matching total is
                // AdditionalCustomResource04Price.
                return RowAnalisys.AdditionalPriceForCustomResource04;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи CustomResource05
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси Тип 05",
                 Description = "Единични допълнителни разходи за ресурси Тип 05 на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalCustomResource05Price
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of resource type 05. The matching total is
                // AdditionalCustomResource05Price.
                return RowAnalisys.AdditionalPriceForCustomResource05;
            }
        }

        /// <summary>
        /// Единична Цена с допълнителни разходи Други
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единични допълнителни разходи за ресурси тип Други",
                 Description = "Единични допълнителни разходи за ресурси тип Други на позицията.",
                 GroupName = "Единични допълнителни разходи")]
        public override double? UnitAdditionalOtherPrice
        {
            get
            {
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // Unit additional cost of "other" resources, the last of the nine inputs that
                // AdditionalPrice adds together through their scaled totals.
                return RowAnalisys.AdditionalPriceForOther;
            }
        }

        /// <summary>
        /// Общо Цена с допълнителни разходи 
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи",
                 Description = "Допълнителни разходи на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalPrice
                => RowCalculator.CalculateAdditionalPrice(AdditionalWorkPrice.Value,
                                            AdditionalMaterialPrice.Value,
                                            AdditionalMechanizationPrice.Value,
                                            AdditionalCustomResource01Price.Value,
                                            AdditionalCustomResource02Price.Value,
                                            AdditionalCustomResource03Price.Value,
                                            AdditionalCustomResource04Price.Value,
                                            AdditionalCustomResource05Price.Value,
                                            AdditionalOtherPrice.Value);

        /// <summary>
        /// Общо Цена с допълнителни разходи Труд
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за турд",
                 Description = "Допълнителни разходи за труд на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalWorkPrice
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalWorkPrice, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи Материал
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за материали",
                 Description = "Допълнителни разходи за материали на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalMaterialPrice
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMaterialPrice, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи Механизация
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за механизация",
                 Description = "Допълнителни разходи за механизация на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalMechanizationPrice
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMechanizationPrice, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи CustomResource01
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси Тип 01",
                 Description = "Допълнителни разходи за ресурси Тип 01 на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalCustomResource01Price
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource01Price, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи CustomResource02
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси Тип 02",
                 Description = "Допълнителни разходи за ресурси Тип 02 на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalCustomResource02Price
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource02Price, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи CustomResource03
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси Тип 03",
                 Description = "Допълнителни разходи за ресурси Тип 03 на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalCustomResource03Price
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource03Price, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи CustomResource04
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси Тип 04",
                 Description = "Допълнителни разходи за ресурси Тип 04 на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalCustomResource04Price
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource04Price, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи CustomResource05
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси Тип 05",
                 Description = "Допълнителни разходи за ресурси Тип 05 на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalCustomResource05Price
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalCustomResource05Price, Quantity);

        /// <summary>
        /// Общо Цена с допълнителни разходи Други
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Допълнителни разходи за ресурси тип Други",
                 Description = "Допълнителни разходи за ресурси тип Други на позицията или клона.",
                 GroupName = "Допълнителни разходи")]
        public override double? AdditionalOtherPrice
            => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalOtherPrice, Quantity);

        /// <summary>
        /// Печалба Труд за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за труд за цялата позиция",
                 Description = "Печалба за ресурсите тип Труд за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? WorkProfit
        {
            get
            {
                // Without additional values there is no profit rate. This test also guards the
                // RowAnalisys reads below, because AdditionalValues is non-null only when
                // RowAnalisys is non-null.
                if (AdditionalValues == null)
                    return 0;

                // Rates can be missing even when additional values exist, and in that case the
                // work profit is 0.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit of work is computed from the analysis' direct and additional
                // unit prices for work, together with the separate direct and additional work
                // rates from AdditionalValues.Profit.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForWork,
                                                                            RowAnalisys.AdditionalPriceForWork,
                                                                            AdditionalValues.Profit.DirectWorkProfit,
                                                                            AdditionalValues.Profit.AdditionalWorkProfit);
                // Turns the unit profit into the profit for the whole position, using Quantity,
                // which is 0 when no quantity was entered.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Cтойност на ресурсите тип Труд с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за труд с печалба",
                 Description = "Общо за ресурси Тип Труд за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalWorkPrice
        {
            get
            {
                // Whole-position total for work: the scaled direct cost, the scaled additional
                // cost and the work profit computed above.
                return RowCalculator.CalculateTypeTotal(DirectWorkPrice, AdditionalWorkPrice, WorkProfit);
            }
        }

        /// <summary>
        /// Печалба Материал за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за материалите за цялата позиция",
                 Description = "Печалба за ресурсите тип Материали за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? MaterialProfit
        {
            get
            {
                // Same guard as WorkProfit: no additional values means no rates, and it also keeps
                // the analysis reads below from running without an analysis.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give a material profit of 0.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Here unitProfit holds the profit per unit of materials, built from the analysis' direct
                // and additional material prices and the two material rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForMaterial,
                                                                            RowAnalisys.AdditionalPriceForMaterial,
                                                                            AdditionalValues.Profit.DirectMaterialProfit,
                                                                            AdditionalValues.Profit.AdditionalMaterialProfit);

                // Scaled to the whole position by Quantity.
                return RowCalculator.CalculateProfit(unitProfit, Quantity);
            }
        }

        /// <summary>
        /// Цена на ресурсите тип Материал с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип Материали с печалба",
                 Description = "Общо за ресурси Тип Материали за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalMaterialPrice
        {
            get
            {
                // Whole-position total for materials: scaled direct cost, scaled additional cost
                // and material profit.
                return RowCalculator.CalculateTypeTotal(DirectMaterialPrice, AdditionalMaterialPrice, MaterialProfit);
            }
        }

        /// <summary>
        /// Печалба Механизация за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за механизацията за цялата позиция",
                 Description = "Печалба за ресурсите тип Механизация за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? MechanizationProfit
        {
            get
            {
                // No additional values means no mechanization profit, and the test also guards the
                // analysis reads that follow.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give a mechanization profit of 0.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit of mechanization from its direct and additional unit prices and
                // the two mechanization rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForMechanization,
                                                                            RowAnalisys.AdditionalPriceForMechanization,
                                                                            AdditionalValues.Profit.DirectMechanizationProfit,
                                                                            AdditionalValues.Profit.AdditionalMechanizationProfit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип Механизация с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за механизацията с печалба",
                 Description = "Общо за ресурси Тип Механизация за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalMechanizationPrice
        {
            get
            {
                // Whole-position total for mechanization, combined the same way as for work and
                // materials.
                return RowCalculator.CalculateTypeTotal(DirectMechanizationPrice, AdditionalMechanizationPrice, MechanizationProfit);
            }
        }

        /// <summary>
        /// Печалба CustomResource01 за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за ресурси Тип 01 за цялата позиция",
                 Description = "Общо печалба за ресурси Тип 01 за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? CustomResource01Profit
        {
            get
            {
                // No additional values means no profit for resource type 01, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for type 01.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for type 01 from its direct and additional unit prices and the
                // type 01 direct and additional rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForCustomResource01,
                                                                            RowAnalisys.AdditionalPriceForCustomResource01,
                                                                            AdditionalValues.Profit.DirectCustomResource01Profit,
                                                                            AdditionalValues.Profit.AdditionalCustomResource01Profit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип CustomResource01 с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип 01 с печалба",
                 Description = "Общо за ресурси Тип 01 за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalCustomResource01
        {
            get
            {
                // Whole-position total for type 01 resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectCustomResource01Price, AdditionalCustomResource01Price, CustomResource01Profit);
            }
        }

        /// <summary>
        /// Печалба CustomResource02 за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за ресурси Тип 02 за цялата позиция",
                 Description = "Общо печалба за ресурси Тип 02 за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? CustomResource02Profit
        {
            get
            {
                // No additional values means no profit for resource type 02, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for type 02.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for type 02 from its direct and additional unit prices and the
                // type 02 rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForCustomResource02,
                                                                            RowAnalisys.AdditionalPriceForCustomResource02,
                                                                            AdditionalValues.Profit.DirectCustomResource02Profit,
                                                                            AdditionalValues.Profit.AdditionalCustomResource02Profit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип CustomResource02 с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип 02 с печалба",
                 Description = "Общо за ресурси Тип 02 за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalCustomResource02
        {
            get
            {
                // Whole-position total for type 02 resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectCustomResource02Price, AdditionalCustomResource02Price, CustomResource02Profit);
            }
        }

        /// <summary>
        /// Печалба CustomResource03 за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за ресурси Тип 03 за цялата позиция",
                 Description = "Общо печалба за ресурси Тип 03 за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? CustomResource03Profit
        {
            get
            {
                // No additional values means no profit for resource type 03, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for type 03.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for type 03 from its direct and additional unit prices and the
                // type 03 rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForCustomResource03,
                                                                            RowAnalisys.AdditionalPriceForCustomResource03,
                                                                            AdditionalValues.Profit.DirectCustomResource03Profit,
                                                                            AdditionalValues.Profit.AdditionalCustomResource03Profit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип CustomResource03 с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип 03 с печалба",
                 Description = "Общо за ресурси Тип 03 за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalCustomResource03
        {
            get
            {
                // Whole-position total for type 03 resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectCustomResource03Price, AdditionalCustomResource03Price, CustomResource03Profit);
            }
        }

        /// <summary>
        /// Печалба CustomResource04 за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за ресурси Тип 04 за цялата позиция",
                 Description = "Общо печалба за ресурси Тип 04 за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? CustomResource04Profit
        {
            get
            {
                // No additional values means no profit for resource type 04, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for type 04.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for type 04 from its direct and additional unit prices and the
                // type 04 rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForCustomResource04,
                                                                            RowAnalisys.AdditionalPriceForCustomResource04,
                                                                            AdditionalValues.Profit.DirectCustomResource04Profit,
                                                                            AdditionalValues.Profit.AdditionalCustomResource04Profit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип CustomResource04 с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип 04 с печалба",
                 Description = "Общо за ресурси Тип 04 за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalCustomResource04
        {
            get
            {
                // Whole-position total for type 04 resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectCustomResource04Price, AdditionalCustomResource04Price, CustomResource04Profit);
            }
        }

        /// <summary>
        /// Печалба CustomResource05 за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за ресурси Тип 05 за цялата позиция",
                 Description = "Общо печалба за ресурси Тип 05 за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? CustomResource05Profit
        {
            get
            {
                // No additional values means no profit for resource type 05, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for type 05.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for type 05 from its direct and additional unit prices and the
                // type 05 rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForCustomResource05,
                                                                            RowAnalisys.AdditionalPriceForCustomResource05,
                                                                            AdditionalValues.Profit.DirectCustomResource05Profit,
                                                                            AdditionalValues.Profit.AdditionalCustomResource05Profit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип CustomResource05 с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за ресурси Тип 05 с печалба",
                 Description = "Общо за ресурси Тип 05 за цялата позиция с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? TotalCustomResource05
        {
            get
            {
                // Whole-position total for type 05 resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectCustomResource05Price, AdditionalCustomResource05Price, CustomResource05Profit);
            }
        }

        /// <summary>
        /// Печалба Други за цялата позиция
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за други за цялата позиция",
                 Description = "Печалба за ресурсите тип Други за цялата позиция.",
                 GroupName = "Крайни стойности")]
        public override double? OthersProfit
        {
            get
            {
                // No additional values means no profit for "other" resources, and the test also
                // guards the analysis reads below.
                if (AdditionalValues == null)
                    return 0;

                // Missing profit rates give 0 for "other" resources.
                if (AdditionalValues.Profit == null)
                    return 0;

                // Profit per unit for "other" resources from their direct and additional unit
                // prices and the matching rates.
                var unitProfit = AnalysisCalculator.CalculateUnitTypeProfit(RowAnalisys.DirectPriceForOther,
                                                                            RowAnalisys.AdditionalPriceForOther,
                                                                            AdditionalValues.Profit.DirectOtherProfit,
                                                                            AdditionalValues.Profit.AdditionalOtherProfit);
                // Scaled to the whole position by Quantity.
                var subProfit = RowCalculator.CalculateProfit(unitProfit, Quantity);

                return subProfit;
            }
        }

        /// <summary>
        /// Цена на ресурсите тип Други с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо за други с печалба",
                 Description = "Общо за ресурсите тип Други с печалба за цялата позиция или клон.",
                 GroupName = "Крайни стойности")]
        public override double? TotalOthersPrice
        {
            get
            {
                // Whole-position total for "other" resources, profit included.
                return RowCalculator.CalculateTypeTotal(DirectOtherPrice, AdditionalOtherPrice, OthersProfit);
            }
        }

        /// <summary>
        /// Единична Стойност
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единична цена",
                 Description = "Единична цена за реда без включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? UnitPrice
        {
            get
            {
                // The unit price is taken whole from the analysis rather than added up from the
                // row's unit values. TotalPrice is this value scaled by Quantity through
                // CalculateTotalPrice.
                return RowAnalisys?.UnitPrice ?? 0;
            }
        }

        /// <summary>
        /// Единична Печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Печалба за единична цена",
                 Description = "Печалбата от единичната цена.",
                 GroupName = "Крайни стойности")]
        public override double? UnitProfit
        {
            get
            {
                // Without additional values the unit profit is reported as 0, even when the
                // analysis exists.
                if (AdditionalValues == null || RowAnalisys == null)
                {
                    return 0;
                }

                // The unit profit as held by the analysis. It is not rebuilt from the per-type
                // profits of this row.
                return RowAnalisys.UnitProfit;
            }
        }

        /// <summary>
        /// Единична Стойност с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Единична цена с печалба",
                 Description = "Единична стойност за реда с включена печалба.",
                 GroupName = "Крайни стойности")]
        public override double? UnitPriceWithProfitRate
        {
            get
            {
                // The unit price with profit also comes from the analysis. TotalPriceWithProfit
                // scales it by Quantity, and Profit reads that scaled total.
                return RowAnalisys?.UnitPriceWithProfit ?? 0;
            }
            set
            {
                // Да не могат нищо да правят, но и да не гърми програмата
            }
        }

        /// <summary>
        /// Крайна Стойност
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо без печалба",
                 Description = "Крайната стойност за реда или клона без включена печалба",
                 GroupName = "Крайни стойности")]
        public override double? TotalPrice
            => RowCalculator.CalculateTotalPrice(UnitPrice, Quantity);

        /// <summary>
        /// Крайна Печалба
        /// </summary>
        [XmlIgnore]
        [DisplayName("Печалба")]
        [Display(Name = "Печалба",
                 Description = "Печалбата на крайната стойност за реда или клона.",
                 GroupName = "Крайни стойности")]
        public override double? Profit
        {
            get
            {
                // Without additional values the row profit is 0, even though TotalPrice and
                // TotalPriceWithProfit can still be read.
                if (AdditionalValues == null)
                    return 0;

                // The row profit is derived from the two whole-position totals, with and without
                // profit, and not from the sum of the nine per-type profits. It therefore follows
                // the analysis' own unit prices.
                return RowCalculator.CalculateRowProfit(TotalPrice, TotalPriceWithProfit);
            }
        }

        /// <summary>
        /// Крайна Стойност с печалба
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Общо с печалба", Description = "Крайната стойност за реда или клона с включена печалба.", GroupName = "Крайни стойности")]
        public override double? TotalPriceWithProfit
            => RowCalculator.CalculateTotalPriceWothProfit(UnitPriceWithProfitRate, Quantity);

        #endregion

        /// <summary>
        /// A parameterless constructor is what XmlSerializer needs to rebuild rows. Until
        /// RowAnalisys is assigned, Code is empty, AdditionalValues is null and every price reads
        /// 0. Clone uses it through an object initializer, whose assignments run in written order,
        /// so AdditionalValues is set after the cloned analysis exists and goes through that
        /// setter's rules.
        /// </summary>
        public RowModel()
        {

        }

        /// <summary>
        /// Announces every bound property of the row, for use after changes that the individual
        /// setters do not report, such as replacing the analysis.
        /// </summary>
        public override void RaiseAll()
        {
            // Identity and tree properties first. RowDimension, Quantity, IsExpanded, RowAnalisys,
            // AdditionalValues and NumerationModel are not named here or in RaiseResults.
            OnPropertysChanged(
                nameof(Items),
                nameof(Path),
                nameof(Code),
                nameof(RowName),
                nameof(Flag),
                nameof(FlagMessage),
                nameof(Indicator));

            // The computed results are announced after the plain properties, through the same
            // method the input setters use.
            RaiseResults();
        }

        /// <summary>
        /// None of the computed properties has a backing field, so views refresh them only when
        /// their names are raised here. A computed property that is added without also adding its
        /// name to this list stays stale in bound views.
        /// </summary>
        public override void RaiseResults()
        {
            // PathCode comes first because it depends on NumerationModel. After it, the unit
            // values are listed before the totals that are derived from them.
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
                nameof(TotalPriceWithProfit));
        }

        /// <summary>
        /// Клонира реда, заедно и всичко останало
        /// </summary>
        /// <returns></returns>
        public override object Clone()
            => new RowModel
            {
                Guid = this.Guid,
                Code = this.Code,
                RowName = this.RowName,
                RowDimension = this.RowDimension,
                Quantity = this.Quantity,
                Flag = this.Flag,
                FlagMessage = this.FlagMessage,
                RowAnalisys = this.RowAnalisys?.CloneThis(),
                AdditionalValues = this.AdditionalValues?.CloneThis(),
                IsBookmark = IsBookmark,
                Notes = Notes,
                ExportNotes = ExportNotes,
            };

        /// <summary>
        /// Клонира реда, заедно и всичко останало
        /// </summary>
        /// <returns></returns>
        public new RowModel CloneThis()
            => (RowModel)Clone();

    }
}
