/*
 * Models a leaf row of the estimate. It has no children and no analysis, and every direct,
 * additional and profit breakdown reads as null. Its figures come from Quantity, UnitExecutionTime
 * and UnitPriceWithProfitRate, which RowCalculator turns into totals and days. Computed properties
 * have no backing field, so their change notifications go through RaiseResults. The Quantity and
 * NumerationModel setters call it, and RaiseAll adds the structural properties. Path and
 * NumerationModel together produce PathCode, so either setter has to announce PathCode again.
 */
using PECore;
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace PEModel
{
    /// <summary>
    /// Marked serializable and saved through XmlSerializer. Only public read-write members not
    /// tagged XmlIgnore reach the XML, which for this row means path, code, name, unit, quantity,
    /// flag and unit price with profit.
    /// </summary>
    [Serializable]
    public class FlatRowModel : RowBase
    {
        private string _path;
        private bool _isExpanded;
        string code;
        string rowName;
        string rowDimension;
        /// <summary>
        /// Kept nullable in storage, but the Quantity getter never exposes null.
        /// </summary>
        double? quantity;
        /// <summary>
        /// Not persisted, because its property is XmlIgnore. After deserialization it stays null
        /// until something assigns it.
        /// </summary>
        AdditionalValuesModel _additonalValues;
        NumerationModel _numerationModel;
        RowFlag flag;
        string flagMessage;
        double? unitExecutionTime;
        /// <summary>
        /// Non-nullable, so the nullable UnitPriceWithProfitRate property always reads a number,
        /// and a null assignment is stored as zero.
        /// </summary>
        double unitPriceWithProfit;

        /// <summary>
        /// Path de la fila (en numeración normal).
        /// </summary>
        public override string Path
        {
            get { return _path; }
            set
            {
                // The field is stored first so that UpdatePaths and any PathCode listener read the
                // new value.
                SetProperty(ref _path, value);
                // UpdatePaths runs on every assignment, right after the new path is stored.
                UpdatePaths();
                // PathCode is computed, so nothing would tell the view it changed unless it is
                // raised here.
                OnPropertyChanged(nameof(this.PathCode));
            }
        }

        /// <summary>
        /// Path de la fila (en numeración personalizada).
        /// </summary>
        public override string PathCode
        {
            // Recomputed on each read from the current Path and NumerationModel, with no caching.
            get { return NumerationHelper.SafeConvertCode(this.Path, NumerationModel); }
        }


        /// <summary>
        /// Se expande la fila de ramificación.
        /// </summary>
        public override bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        /// <summary>
        /// A flat row never has children. The getter always returns null and the setter discards
        /// its value, and the attributes only declare which row types the collection would accept.
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
        public override ObservableCollection<RowBase> Items { get { return null; } set { } }

        public override string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }
        public override string RowName
        {
            get => rowName;
            set => SetProperty(ref rowName, value);
        }
        public override string RowDimension { get => rowDimension; set => SetProperty(ref rowDimension, value); }
        public override double? Quantity
        {
            // Reads zero when nothing has been set, so TotalExecutionTime and TotalPriceWithProfit
            // always get a numeric quantity.
            get => quantity == null ? 0.0 : quantity;
            // The value is rounded by MathHelper.RoundQuantity before it is stored. RaiseResults
            // is passed to SetProperty as a callback, so the totals that depend on quantity are
            // announced again.
            set => SetProperty(ref quantity, MathHelper.RoundQuantity(value), RaiseResults);
        }

        /// <summary>
        /// A flat row carries no analysis. Reads give null and writes are ignored.
        /// </summary>
        public override AnalysisModel RowAnalisys { get { return null; } set { } }
        public override RowFlag Flag
        {
            get => flag;
            set => SetProperty(ref flag, value);
        }

        public override string FlagMessage
        {
            get => flagMessage;
            set => SetProperty(ref flagMessage, value);
        }
        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues
        {
            get => _additonalValues;
            // RaiseResults runs after every assignment, even when the value did not change.
            set { SetProperty(ref _additonalValues, value); RaiseResults(); }
        }
        [XmlIgnore]
        public override NumerationModel NumerationModel
        {
            get => _numerationModel;
            // PathCode depends on the numeration, so it is raised explicitly. RaiseResults then
            // refreshes the rest of the computed values.
            set { SetProperty(ref _numerationModel, value); OnPropertyChanged(nameof(this.PathCode)); RaiseResults(); }
        }
        /// <summary>
        /// Fixed to None; no setter exists.
        /// </summary>
        public override IndicatorType Indicator => IndicatorType.None;
        [XmlIgnore]
        public override double? UnitDirectPrice => null;
        [XmlIgnore]
        public override double? UnitDirectWorkPrice => null;
        [XmlIgnore]
        public override double? UnitDirectMaterialPrice => null;
        [XmlIgnore]
        public override double? UnitDirectMechanizationPrice => null;
        [XmlIgnore]
        public override double? UnitDirectCustomResource01Price => null;
        [XmlIgnore]
        public override double? UnitDirectCustomResource02Price => null;
        [XmlIgnore]
        public override double? UnitDirectCustomResource03Price => null;
        [XmlIgnore]
        public override double? UnitDirectCustomResource04Price => null;
        [XmlIgnore]
        public override double? UnitDirectCustomResource05Price => null;
        [XmlIgnore]
        public override double? UnitDirectOtherPrice => null;
        [XmlIgnore]
        public override double? DirectPrice => null;
        [XmlIgnore]
        public override double? DirectWorkPrice => null;
        [XmlIgnore]
        public override double? DirectMaterialPrice => null;
        [XmlIgnore]
        public override double? DirectMechanizationPrice => null;
        [XmlIgnore]
        public override double? DirectCustomResource01Price => null;
        [XmlIgnore]
        public override double? DirectCustomResource02Price => null;
        [XmlIgnore]
        public override double? DirectCustomResource03Price => null;
        [XmlIgnore]
        public override double? DirectCustomResource04Price => null;
        [XmlIgnore]
        public override double? DirectCustomResource05Price => null;
        [XmlIgnore]
        public override double? DirectOtherPrice => null;
        [XmlIgnore]
        public override double? UnitExecutionTime { get => unitExecutionTime; set => SetProperty(ref unitExecutionTime, value, RaiseResults); }
        [XmlIgnore]
        public override double? UnitsPer8h => UnitExecutionTime is null ? 0.0 : (8d / UnitExecutionTime);
        [XmlIgnore]
        public override double? TotalExecutionTime => UnitExecutionTime is null || Quantity is null ? 0.0 : UnitExecutionTime.Value * Quantity.Value;
        [XmlIgnore]
        public override double? ExecutionDays => RowCalculator.CalculateTotalExecutionDays(TotalExecutionTime);
        [XmlIgnore]
        public override double? UnitAdditionalPrice => null;
        [XmlIgnore]
        public override double? UnitAdditionalWorkPrice => null;
        [XmlIgnore]
        public override double? UnitAdditionalMaterialPrice => null;
        [XmlIgnore]
        public override double? UnitAdditionalMechanizationPrice => null;
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource01Price => null;
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource02Price => null;
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource03Price => null;
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource04Price => null;
        [XmlIgnore]
        public override double? UnitAdditionalCustomResource05Price => null;
        [XmlIgnore]
        public override double? UnitAdditionalOtherPrice => null;
        [XmlIgnore]
        public override double? AdditionalPrice => null;
        [XmlIgnore]
        public override double? AdditionalWorkPrice => null;
        [XmlIgnore]
        public override double? AdditionalMaterialPrice => null;
        [XmlIgnore]
        public override double? AdditionalMechanizationPrice => null;
        [XmlIgnore]
        public override double? AdditionalCustomResource01Price => null;
        [XmlIgnore]
        public override double? AdditionalCustomResource02Price => null;
        [XmlIgnore]
        public override double? AdditionalCustomResource03Price => null;
        [XmlIgnore]
        public override double? AdditionalCustomResource04Price => null;
        [XmlIgnore]
        public override double? AdditionalCustomResource05Price => null;
        [XmlIgnore]
        public override double? AdditionalOtherPrice => null;
        [XmlIgnore]
        public override double? WorkProfit => null;
        [XmlIgnore]
        public override double? TotalWorkPrice => null;
        [XmlIgnore]
        public override double? MaterialProfit => null;
        [XmlIgnore]
        public override double? TotalMaterialPrice => null;
        [XmlIgnore]
        public override double? MechanizationProfit => null;
        [XmlIgnore]
        public override double? TotalMechanizationPrice => null;
        [XmlIgnore]
        public override double? CustomResource01Profit => null;
        [XmlIgnore]
        public override double? TotalCustomResource01 => null;
        [XmlIgnore]
        public override double? CustomResource02Profit => null;
        [XmlIgnore]
        public override double? TotalCustomResource02 => null;
        [XmlIgnore]
        public override double? CustomResource03Profit => null;
        [XmlIgnore]
        public override double? TotalCustomResource03 => null;
        [XmlIgnore]
        public override double? CustomResource04Profit => null;
        [XmlIgnore]
        public override double? TotalCustomResource04 => null;
        [XmlIgnore]
        public override double? CustomResource05Profit => null;
        [XmlIgnore]
        public override double? TotalCustomResource05 => null;
        [XmlIgnore]
        public override double? OthersProfit => null;
        [XmlIgnore]
        public override double? TotalOthersPrice => null;
        [XmlIgnore]
        public override double? UnitPrice => null;
        [XmlIgnore]
        public override double? UnitProfit => null;
        public override double? UnitPriceWithProfitRate
        {
            get => unitPriceWithProfit;

            set
            {
                // The incoming value is rounded before it is stored, and null becomes 0.
                // SetProperty reports whether the value actually changed, and only then is
                // TotalPriceWithProfit announced.
                if (SetProperty(ref unitPriceWithProfit, MathHelper.Round(value ?? 0)))
                { OnPropertyChanged(nameof(TotalPriceWithProfit)); }
            }
        }

        [XmlIgnore]
        public override double? TotalPrice => null;
        [XmlIgnore]
        public override double? Profit => null;
        [XmlIgnore]
        public override double? TotalPriceWithProfit => RowCalculator.CalculateTotalPriceWothProfit(UnitPriceWithProfitRate, Quantity);


        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild the row when it loads.
        /// </summary>
        public FlatRowModel() { }

        /// <summary>
        /// Actualiza todos las propiedads modificadas, incluso las que no ha sido notificadas a la View, .
        /// </summary>
        public override void RaiseAll()
        {
            // Announces the structural and descriptive properties first. It then hands over to
            // RaiseResults so that every computed value is refreshed as well.
            OnPropertysChanged(nameof(this.Items),
                                                nameof(this.Path),
                                                nameof(this.Code),
                                                nameof(this.RowName),
                                                nameof(this.Flag),
                                                nameof(this.FlagMessage),
                                                nameof(this.Indicator));

            RaiseResults();
        }

        /// <summary>
        /// Actualiza todos los valores modificados del presupuesto.
        /// </summary>
        public override void RaiseResults()
        {
            // Fires one notification per listed name. It computes nothing itself: listeners
            // re-read the getters, which derive their values on demand. A computed property added
            // to the class has to be added to this list, or the view will not refresh it.
            OnPropertysChanged(nameof(this.PathCode),
                //Unit Direct values
                      nameof(this.UnitDirectPrice),
                      nameof(this.UnitDirectWorkPrice),
                      nameof(this.UnitDirectMaterialPrice),
                      nameof(this.UnitDirectMechanizationPrice),
                      nameof(this.UnitDirectOtherPrice),
                      nameof(this.DirectPrice),
                      nameof(this.DirectWorkPrice),
                      nameof(this.DirectMaterialPrice),
                      nameof(this.DirectMechanizationPrice),
                      nameof(this.DirectOtherPrice),
                      nameof(this.UnitExecutionTime),
                      nameof(this.UnitsPer8h),
                      nameof(this.TotalExecutionTime),
                      nameof(this.ExecutionDays),


                //Unit Additional values
                      nameof(this.UnitAdditionalPrice),
                      nameof(this.UnitAdditionalWorkPrice),
                      nameof(this.UnitAdditionalMaterialPrice),
                      nameof(this.UnitAdditionalMechanizationPrice),
                      nameof(this.UnitAdditionalOtherPrice),
                      nameof(this.AdditionalPrice),

                      nameof(this.AdditionalWorkPrice),
                      nameof(this.AdditionalMaterialPrice),
                      nameof(this.AdditionalMechanizationPrice),
                      nameof(this.AdditionalOtherPrice),


                //Por ahora no se va a usar. Pero para futuras expansiones.
                      nameof(this.UnitProfit),
                      nameof(this.Profit),

                //Unit price
                      nameof(this.UnitPrice),
                      nameof(this.UnitPriceWithProfitRate),

                //Importes:
                      nameof(this.TotalPrice),
                      nameof(this.TotalPriceWithProfit));
        }
        public override object Clone()
        {
            // Builds a new row through the public setters. As a result, Quantity and
            // UnitPriceWithProfitRate are rounded again, and Quantity triggers RaiseResults on the
            // copy. The copy keeps the same Guid. Path, NumerationModel, AdditionalValues,
            // UnitExecutionTime and IsExpanded are not copied and start at their defaults.
            return new FlatRowModel()
            {
                Guid = this.Guid,
                Code = this.Code,
                RowName = this.RowName,
                RowDimension = this.RowDimension,
                Quantity = this.Quantity,
                Flag = this.Flag,
                FlagMessage = this.FlagMessage,
                UnitPriceWithProfitRate = this.UnitPriceWithProfitRate,
                Notes = this.Notes,
                ExportNotes = this.ExportNotes,
            };
        }

        /// <summary>
        /// A typed wrapper around Clone, so callers can get a FlatRowModel without casting.
        /// </summary>
        public FlatRowModel CloneThis()
        {
            return (FlatRowModel)this.Clone();
        }
    }
}
