/*
 * Models an estimate section: a node in the row tree whose Items hold RowModel rows and nested
 * CloneModel sections. A section has no quantity, analysis or per-unit prices of its own, and
 * those properties return null. Every cost and time total is computed on read by summing the
 * children's values, so sections nest to any depth and reflect their current children. The
 * per-type profits instead apply this section's own AdditionalValues.ProfitRate to its summed
 * costs. Because the totals have no backing fields, setters that change their inputs call
 * RaiseResults to notify listeners.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using PECore;

namespace PEModel4
{
    /// <summary>
    /// Текущий раздел, который является клоном всей сметы/раздела
    /// </summary>
    [System.SerializableAttribute()]
    public class CloneModel : RowBase
    {
        /// <summary>
        /// Путь
        /// </summary>
        string _path;

        /// <summary>
        /// Состояние развернутости
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// Дочерние элементы
        /// </summary>
        private ObservableCollection<RowBase> items;

        /// <summary>
        /// Шифр
        /// </summary>
        private string code;

        /// <summary>
        /// Наименование
        /// </summary>
        private string rowName;

        /// <summary>
        /// Доп. значения
        /// </summary>
        AdditionalValuesModel _additonalValues;

        /// <summary>
        /// Модель, хронящая настойки нумерации
        /// </summary>
        NumerationModel _numerationModel;

        /// <summary>
        /// Флаг строки
        /// </summary>
        private RowFlag flag;

        /// <summary>
        /// Сообщение для флага
        /// </summary>
        private string flagMessage;

        /// <summary>
        /// Путь
        /// </summary>
        public override string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // Order matters: the path is stored first, then the inherited UpdatePaths runs
                // with the new value, then PathCode is announced because it derives from Path.
                SetProperty(ref _path, value); UpdatePaths(); OnPropertyChanged("PathCode");
            }
        }

        /// <summary>
        /// Путь
        /// </summary>
        public override string PathCode
        {
            get
            {
                // Recomputed on every read from Path and NumerationModel, which is why both of
                // their setters raise PathCode.
                return NumerationHelper.SafeConvertCode(this.Path, this.NumerationModel);
            }
        }

        /// <summary>
        /// Состояние развернутости
        /// </summary>
        public override bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        /// <summary>
        /// Дочерние элементы
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        public override ObservableCollection<RowBase> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                // The XmlArrayItem attributes let the serializer read and write both row and
                // section children, so nested sections round-trip. Replacing the collection
                // re-raises the totals, since every sum depends on Items; changes made inside the
                // existing collection do not pass through this setter.
                SetProperty(ref this.items, value);
                RaiseResults();
            }
        }

        /// <summary>
        /// Шифр
        /// </summary>
        public override string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                this.SetProperty(ref this.code, value);
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public override string RowName
        {
            get
            {
                return this.rowName;
            }
            set
            {
                this.SetProperty(ref this.rowName, value);
            }
        }

        /// <summary>
        /// Размерность виртуального элемента
        /// </summary>
        public override string RowDimension
        {
            get
            {
                return "";
            }
            // Assignments are discarded; a section has no unit of measure.
            set
            {
            }
        }

        /// <summary>
        /// Количество
        /// </summary>
        public override double? Quantity
        {
            get
            {
                // Null marks the section as having no quantity; ReportModel casts Quantity only
                // for RowModel instances, so it never reads this value.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Анализ расчёта
        /// </summary>
        public override AnalysisModel RowAnalisys
        {
            get
            {
                // Null, so code that reads RowAnalisys has to check first that the element is a
                // RowModel, as ReportModel does.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Флаг строки
        /// </summary>
        public override RowFlag Flag
        {
            get
            {
                return this.flag;
            }
            set
            {
                // ReportModel's resource flagging assigns flags only to RowModel rows, so a
                // section keeps whatever flag it was given.
                this.SetProperty(ref this.flag, value);
            }
        }

        /// <summary>
        /// Сообщение для флага
        /// </summary>
        public override string FlagMessage
        {
            get
            {
                return this.flagMessage;
            }
            set
            {
                this.SetProperty(ref this.flagMessage, value);
            }
        }

        /// <summary>
        /// Доп. значения
        /// </summary>
        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues
        {
            get
            {
                return _additonalValues;
            }
            set
            {
                // Marked XmlIgnore, so it is neither written to nor read from XML. Setting it
                // re-raises the totals because the per-type profits read ProfitRate from it.
                SetProperty(ref _additonalValues, value);
                RaiseResults();
            }
        }

        /// <summary>
        /// Модель, хронящая настойки нумерации
        /// </summary>
        [XmlIgnore]
        public override NumerationModel NumerationModel
        {
            get
            {
                return _numerationModel;
            }
            set
            {
                // Also XmlIgnore. PathCode is raised explicitly because it is formatted through
                // this model, and then the totals are raised.
                SetProperty(ref _numerationModel, value);
                OnPropertyChanged("PathCode");
                RaiseResults();
            }
        }

        /// <summary>
        /// Цена прямых затрат за сумму
        /// </summary>
        public override double? UnitDirectPrice
        {
            // All Unit… properties of a section return null rather than a number.
            get { return null; }
        }

        /// <summary>
        /// Цена прямых затрат за сумму из трудовых ресурсов
        /// </summary>
        public override double? UnitDirectWorkPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена прямых затрат за сумму из материальных ресурсов
        /// </summary>
        public override double? UnitDirectMaterialPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена прямых затрат за сумму из механизация
        /// </summary>
        public override double? UnitDirectMechanizationPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена прямых затрат за сумму из прочих
        /// </summary>
        public override double? UnitDirectOtherPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена прямых затрат 
        /// </summary>
        [XmlIgnore]
        public override double DirectPrice
        {

            get
            {

                // Passes each child's DirectPrice to CloneCalculator.Sum. A child section answers
                // with its own sum, so the recursion covers the whole subtree. Items must be
                // non-null when this is read, since Select is called on it directly.
                return CloneCalculator.Sum(this.Items.Select(r => r.DirectPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена прямых затрат из трудовых ресурсов
        /// </summary>
        [XmlIgnore]
        public override double DirectWorkPrice
        {

            get
            {

                // Same child-sum pattern per resource type; the direct and additional getters
                // differ only in which child property they read.
                return CloneCalculator.Sum(this.Items.Select(r => r.DirectWorkPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена прямых затрат из материальных ресурсов
        /// </summary>
        [XmlIgnore]
        public override double DirectMaterialPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.DirectMaterialPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена прямых затрат из механизации
        /// </summary>
        [XmlIgnore]
        public override double DirectMechanizationPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.DirectMechanizationPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена прямых затрат из прочих ресурсов
        /// </summary>
        [XmlIgnore]
        public override double DirectOtherPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.DirectOtherPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена за единицу объема работы по ГРЭСН
        /// </summary>
        [XmlIgnore]
        public override double? UnitExecutionTime
        {
            get { return null; }
        }

        /// <summary>
        /// Норма выработки в единицу работы на человека
        /// </summary>
        [XmlIgnore]
        public override double? UnitsPer8h
        {
            get { return null; }
        }

        /// <summary>
        /// Общая трудоёмкость в чел.-ч
        /// </summary>
        [XmlIgnore]
        public override double TotalExecutionTime
        {

            get
            {

                // Time totals go through CloneCalculator.SumForTime instead of Sum.
                return CloneCalculator.SumForTime(this.Items.Select(r => r.TotalExecutionTime).ToArray());
            }
        }

        /// <summary>
        /// Нормативная трудоёмкость выработки в машине
        /// </summary>
        [XmlIgnore]
        public override double ExecutionDays
        {

            get
            {

                // Same SumForTime pattern over the children's ExecutionDays.
                return CloneCalculator.SumForTime(this.Items.Select(r => r.ExecutionDays).ToArray());
            }
        }

        /// <summary>
        /// Цена доп. затрат за сумму
        /// </summary>
        public override double? UnitAdditionalPrice
        {
            // Same null rule for the per-unit additional prices.
            get { return null; }
        }

        /// <summary>
        /// Цена доп. затрат за сумму из трудовых ресурсов
        /// </summary>
        public override double? UnitAdditionalWorkPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена доп. затрат за сумму из материальных ресурсов
        /// </summary>
        public override double? UnitAdditionalMaterialPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена доп. затрат за сумму из механизации
        /// </summary>
        public override double? UnitAdditionalMechanizationPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена доп. затрат за сумму из прочих ресурсов
        /// </summary>
        public override double? UnitAdditionalOtherPrice
        {
            get { return null; }
        }

        /// <summary>
        /// Цена дополнительных затрат за сумму
        /// </summary>
        [XmlIgnore]
        public override double AdditionalPrice
        {

            get
            {

                // Additional costs are summed over the children in the same way as direct costs.
                return CloneCalculator.Sum(this.Items.Select(r => r.AdditionalPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена дополнительных затрат за сумму из трудовых ресурсов
        /// </summary>
        [XmlIgnore]
        public override double AdditionalWorkPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.AdditionalWorkPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена дополнительных затрат за сумму из материальных ресурсов
        /// </summary>
        [XmlIgnore]
        public override double AdditionalMaterialPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.AdditionalMaterialPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена дополнительных затрат за сумму из механизации
        /// </summary>
        [XmlIgnore]
        public override double AdditionalMechanizationPrice
        {

            get
            {
                return CloneCalculator.Sum(this.Items.Select(r => r.AdditionalMechanizationPrice).ToArray());
            }
        }

        /// <summary>
        /// Цена дополнительных затрат за сумму из прочих ресурсов
        /// </summary>
        [XmlIgnore]
        public override double AdditionalOtherPrice
        {

            get
            {

                return CloneCalculator.Sum(this.Items.Select(r => r.AdditionalOtherPrice).ToArray());
            }
        }

        /// <summary>
        /// Прибыль из трудовых ресурсов
        /// </summary>
        [XmlIgnore]
        public override double WorkProfit
        {
            get
            {
                // Without AdditionalValues the section adds no profit, and the matching Total…
                // price reduces to direct plus additional.
                if (this.AdditionalValues == null)
                {
                    return 0;
                }
                // Example: DirectWorkPrice 1000 and AdditionalWorkPrice 200 at a ProfitRate of 0.1
                // give 120, so TotalWorkPrice becomes 1320.
                return (this.DirectWorkPrice + this.AdditionalWorkPrice) * this.AdditionalValues.ProfitRate;
            }
        }

        /// <summary>
        /// Общая цена за сумму из трудовых ресурсов
        /// </summary>
        [XmlIgnore]
        public override double TotalWorkPrice
        {
            // Each read sums the subtree again: once here and once inside WorkProfit.
            get { return this.DirectWorkPrice + this.AdditionalWorkPrice + this.WorkProfit; }
        }

        /// <summary>
        /// Прибыль из материальных ресурсов
        /// </summary>
        [XmlIgnore]
        public override double MaterialProfit
        {
            get
            {
                if (this.AdditionalValues == null)
                {
                    return 0;
                }
                // Same formula as WorkProfit, applied to material costs.
                return (this.DirectMaterialPrice + this.AdditionalMaterialPrice) * this.AdditionalValues.ProfitRate;
            }
        }

        /// <summary>
        /// Общая цена за сумму из материальных ресурсов
        /// </summary>
        [XmlIgnore]
        public override double TotalMaterialPrice
        {
            // Same composition as TotalWorkPrice, for materials.
            get { return this.DirectMaterialPrice + this.AdditionalMaterialPrice + this.MaterialProfit; }
        }

        /// <summary>
        /// Прибыль из механизации
        /// </summary>
        [XmlIgnore]
        public override double MechanizationProfit
        {
            get
            {
                if (this.AdditionalValues == null)
                {
                    return 0;
                }
                // Same formula as WorkProfit, applied to mechanization costs.
                return (this.DirectMechanizationPrice + this.AdditionalMechanizationPrice) * this.AdditionalValues.ProfitRate;
            }
        }

        /// <summary>
        /// Общая цена за сумму из механизации
        /// </summary>
        [XmlIgnore]
        public override double TotalMechanizationPrice
        {
            get { return this.DirectMechanizationPrice + this.AdditionalMechanizationPrice + this.MechanizationProfit; }
        }

        /// <summary>
        /// Прибыль из прочих ресурсов
        /// </summary>
        [XmlIgnore]
        public override double OthersProfit
        {
            get
            {
                if (this.AdditionalValues == null)
                {
                    return 0;
                }
                // Same formula as WorkProfit, applied to the other-resource costs.
                return (this.DirectOtherPrice + this.AdditionalOtherPrice) * this.AdditionalValues.ProfitRate;
            }
        }

        /// <summary>
        /// Общая цена за сумму из прочих ресурсов
        /// </summary>
        [XmlIgnore]
        public override double TotalOthersPrice
        {
            get { return this.DirectOtherPrice + this.AdditionalOtherPrice + this.OthersProfit; }
        }

        /// <summary>
        /// Цена за единицу 
        /// </summary>
        [XmlIgnore]
        public override double? UnitPrice
        {
            // Per-unit price and profit values are null for a section, like the other Unit…
            // properties.
            get { return null; }
        }

        /// <summary>
        /// Прибыль за единицу
        /// </summary>
        [XmlIgnore]
        public override double? UnitProfit
        {
            get { return null; }
        }

        /// <summary>
        /// Цена за единицу с прибылью
        /// </summary>
        [XmlIgnore]
        public override double? UnitPriceWithProfitRate
        {
            get { return null; }
        }

        /// <summary>
        /// Цена за сумму
        /// </summary>
        [XmlIgnore]
        public override double TotalPrice
        {

            get
            {

                // The overall totals sum the children's own totals rather than combining the
                // per-type totals above.
                return CloneCalculator.Sum(this.Items.Select(r => r.TotalPrice).ToArray());
            }
        }

        /// <summary>
        /// Прибыль от работ
        /// </summary>
        [XmlIgnore]
        public override double Profit
        {

            get
            {

                // Sums the children's Profit, so this section's ProfitRate does not enter it,
                // unlike the per-type profits.
                return CloneCalculator.Sum(this.Items.Select(r => r.Profit).ToArray());
            }
        }

        /// <summary>
        /// Цена за сумму с прибылью
        /// </summary>
        [XmlIgnore]
        public override double TotalPriceWithProfit
        {

            get
            {

                // Same child-sum pattern over TotalPriceWithProfit.
                return CloneCalculator.Sum(this.Items.Select(r => r.TotalPriceWithProfit).ToArray());
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public CloneModel() : base()
        {
        }

        /// <summary>
        /// Вызов всех событий
        /// </summary>
        public override void RaiseAll()
        {
            // Announces every stored property and then the computed results, so listeners re-read
            // everything after one call.
            this.OnPropertyChanged("Items");
            this.OnPropertyChanged("Parent");
            this.OnPropertyChanged("Path");
            this.OnPropertyChanged("Code");
            this.OnPropertyChanged("RowName");
            this.OnPropertyChanged("Flag");
            this.OnPropertyChanged("FlagMessage");
            this.RaiseResults();
        }

        /// <summary>
        /// Вызов всех событий результатов
        /// </summary>
        public override void RaiseResults()
        {
            // Only the names listed here are announced. The computed getters raise nothing
            // themselves, so this list decides which results a bound view re-reads after an input
            // changes.
            this.OnPropertysChanged(

                   "PathCode",
                   "TotalExecutionTime",
                   "ExecutionDays",

                   "DirectPrice",
                   "DirectWorkPrice",
                   "DirectMaterialPrice",
                   "DirectMechanizationPrice",
                   "DirectOtherPrice",


                   "AdditionalPrice",
                   "AdditionalWorkPrice",
                   "AdditionalMaterialPrice",
                   "AdditionalMechanizationPrice",
                   "AdditionalOtherPrice",

                   "WorkProfit",
                   "TotalWorkPrice",
                   "MaterialProfit",
                   "TotalMaterialPrice",
                   "MechanizationProfit",
                   "TotalMechanizationPrice",
                   "OthersProfit",
                   "TotalOthersPrice",

                   "Profit",
                   "TotalPrice",
                   "TotalPriceWithProfit");

        }

        /// <summary>
        /// Клонирование
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Copies code, name, flag, message and expansion state; Path, AdditionalValues and
            // NumerationModel are not copied.
            CloneModel clone = new CloneModel();
            clone.Code = this.Code;
            clone.RowName = this.RowName;
            clone.Flag = this.Flag;
            clone.FlagMessage = this.FlagMessage;
            clone.IsExpanded = this.IsExpanded;
            // Deep-copies the children by concrete type through their CloneThis methods, so nested
            // sections are copied recursively; a child of any other type is not carried over.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i] is RowModel)
                {
                    clone.Items.Add(((RowModel)this.Items[i]).CloneThis());
                }
                if (this.Items[i] is CloneModel)
                {
                    clone.Items.Add(((CloneModel)this.Items[i]).CloneThis());
                }
            }
            return clone;
        }

        /// <summary>
        /// Клонирование
        /// </summary>
        /// <returns></returns>
        public CloneModel CloneThis()
        {
            // Typed wrapper that the parent section's Clone calls, so the recursion runs through
            // this same method.
            return (CloneModel)this.Clone();
        }
    }
}
