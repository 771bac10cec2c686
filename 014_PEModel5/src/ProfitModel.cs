/*
 * Holds profit rates for eighteen cost categories, split into direct and additional groups, behind
 * the abstract ProfitBase contract that callers read from. FullProfitModel stores each rate in its
 * own field. ProfitModel keeps one rate, returns it from every category getter and drops writes to
 * those categories. Both send writes through setter helpers inherited from ModelBase and make
 * copies through Clone, with CloneThis returning a typed copy. ProfitBase lists the concrete types
 * for XmlSerializer, so an object typed as the base can round-trip as its actual class.
 */
using System;
using PECore;

namespace PEModel5
{
    /// <summary>
    /// Keeps an independent rate per category, and nothing ties one property to another. No range
    /// check is applied here, so a zero or negative rate is stored as given, unlike
    /// ProfitModel.Profit.
    /// </summary>
    [Serializable]
    public class FullProfitModel : ProfitBase
    {
        #region Поля

        /// <summary>
        /// Direct-group rates, one per category. Each is changed only through its matching
        /// property, so SetProperty sees every write.
        /// </summary>
        private double _directWorkProfit;
        private double _directMaterialProfit;
        private double _directMechanizationProfit;
        private double _directCustomResource01Profit;
        private double _directCustomResource02Profit;
        private double _directCustomResource03Profit;
        private double _directCustomResource04Profit;
        private double _directCustomResource05Profit;
        private double _directOtherProfit;

        /// <summary>
        /// Additional-group rates, paired one to one with the direct fields above and written the
        /// same way.
        /// </summary>
        private double _additionalWorkProfit;
        private double _additionalMaterialProfit;
        private double _additionalMechanizationProfit;
        private double _additionalCustomResource01Profit;
        private double _additionalCustomResource02Profit;
        private double _additionalCustomResource03Profit;
        private double _additionalCustomResource04Profit;
        private double _additionalCustomResource05Profit;
        private double _additionalOtherProfit;

        #endregion

        /// <summary>
        /// Every property in this class has the same shape: the getter returns its field, and the
        /// setter passes that field by ref to SetProperty from ModelBase. Whatever that helper does
        /// on a change therefore applies alike to all eighteen rates.
        /// </summary>
        public override double DirectWorkProfit
        {
            get => _directWorkProfit;
            set => SetProperty(ref _directWorkProfit, value);
        }

        public override double DirectMaterialProfit
        {
            get => _directMaterialProfit;
            set => SetProperty(ref _directMaterialProfit, value);
        }

        public override double DirectMechanizationProfit
        {
            get => _directMechanizationProfit;
            set => SetProperty(ref _directMechanizationProfit, value);
        }

        public override double DirectCustomResource01Profit
        {
            get => _directCustomResource01Profit;
            set => SetProperty(ref _directCustomResource01Profit, value);
        }

        public override double DirectCustomResource02Profit
        {
            get => _directCustomResource02Profit;
            set => SetProperty(ref _directCustomResource02Profit, value);
        }

        public override double DirectCustomResource03Profit
        {
            get => _directCustomResource03Profit;
            set => SetProperty(ref _directCustomResource03Profit, value);
        }

        public override double DirectCustomResource04Profit
        {
            get => _directCustomResource04Profit;
            set => SetProperty(ref _directCustomResource04Profit, value);
        }

        public override double DirectCustomResource05Profit
        {
            get => _directCustomResource05Profit;
            set => SetProperty(ref _directCustomResource05Profit, value);
        }

        public override double DirectOtherProfit
        {
            get => _directOtherProfit;
            set => SetProperty(ref _directOtherProfit, value);
        }

        public override double AdditionalWorkProfit
        {
            get => _additionalWorkProfit;
            set => SetProperty(ref _additionalWorkProfit, value);
        }

        public override double AdditionalMaterialProfit
        {
            get => _additionalMaterialProfit;
            set => SetProperty(ref _additionalMaterialProfit, value);
        }

        public override double AdditionalMechanizationProfit
        {
            get => _additionalMechanizationProfit;
            set => SetProperty(ref _additionalMechanizationProfit, value);
        }

        public override double AdditionalCustomResource01Profit
        {
            get => _additionalCustomResource01Profit;
            set => SetProperty(ref _additionalCustomResource01Profit, value);
        }

        public override double AdditionalCustomResource02Profit
        {
            get => _additionalCustomResource02Profit;
            set => SetProperty(ref _additionalCustomResource02Profit, value);
        }

        public override double AdditionalCustomResource03Profit
        {
            get => _additionalCustomResource03Profit;
            set => SetProperty(ref _additionalCustomResource03Profit, value);
        }

        public override double AdditionalCustomResource04Profit
        {
            get => _additionalCustomResource04Profit;
            set => SetProperty(ref _additionalCustomResource04Profit, value);
        }

        public override double AdditionalCustomResource05Profit
        {
            get => _additionalCustomResource05Profit;
            set => SetProperty(ref _additionalCustomResource05Profit, value);
        }

        public override double AdditionalOtherProfit
        {
            get => _additionalOtherProfit;
            set => SetProperty(ref _additionalOtherProfit, value);
        }

        #region Методы

        /// <summary>
        /// Builds a new instance and assigns all eighteen rates through the public setters, so the
        /// copy goes through the same SetProperty path. Only the rates are carried over. Because
        /// they are doubles, later edits to either object leave the other unchanged.
        /// </summary>
        public override object Clone()
        {
            return new FullProfitModel
            {
                DirectWorkProfit = DirectWorkProfit,
                DirectMaterialProfit = DirectMaterialProfit,
                DirectMechanizationProfit = DirectMechanizationProfit,
                DirectCustomResource01Profit = DirectCustomResource01Profit,
                DirectCustomResource02Profit = DirectCustomResource02Profit,
                DirectCustomResource03Profit = DirectCustomResource03Profit,
                DirectCustomResource04Profit = DirectCustomResource04Profit,
                DirectCustomResource05Profit = DirectCustomResource05Profit,
                DirectOtherProfit = DirectOtherProfit,
                AdditionalWorkProfit = AdditionalWorkProfit,
                AdditionalMaterialProfit = AdditionalMaterialProfit,
                AdditionalMechanizationProfit = AdditionalMechanizationProfit,
                AdditionalCustomResource01Profit = AdditionalCustomResource01Profit,
                AdditionalCustomResource02Profit = AdditionalCustomResource02Profit,
                AdditionalCustomResource03Profit = AdditionalCustomResource03Profit,
                AdditionalCustomResource04Profit = AdditionalCustomResource04Profit,
                AdditionalCustomResource05Profit = AdditionalCustomResource05Profit,
                AdditionalOtherProfit = AdditionalOtherProfit
            };
        }

        /// <summary>
        /// Hides the base CloneThis with a typed version. The cast always succeeds because Clone
        /// here always returns a FullProfitModel. A call made through a ProfitBase or ModelBase
        /// reference reaches the base member, not this one.
        /// </summary>
        public new FullProfitModel CloneThis()
        {
            return (FullProfitModel) Clone();
        }

        #endregion
    }

    /// <summary>
    /// Common contract for rate objects: eighteen abstract category rates, direct and additional,
    /// that each subclass backs in its own way. The XmlInclude attributes let XmlSerializer write a
    /// ProfitBase-typed member as whichever listed class it holds and read it back as that class. A
    /// further subclass must be added to this list to serialize that way.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ProfitModel))]
    [System.Xml.Serialization.XmlInclude(typeof(FullProfitModel))]
    [System.Xml.Serialization.XmlInclude(typeof(AdvancedProfitModel))]
    public abstract class ProfitBase : ModelBase
    {
        #region Свойства

        public abstract double DirectWorkProfit { get; set; }
        public abstract double DirectMaterialProfit { get; set; }
        public abstract double DirectMechanizationProfit { get; set; }
        public abstract double DirectCustomResource01Profit { get; set; }
        public abstract double DirectCustomResource02Profit { get; set; }
        public abstract double DirectCustomResource03Profit { get; set; }
        public abstract double DirectCustomResource04Profit { get; set; }
        public abstract double DirectCustomResource05Profit { get; set; }
        public abstract double DirectOtherProfit { get; set; }

        public abstract double AdditionalWorkProfit { get; set; }
        public abstract double AdditionalMaterialProfit { get; set; }
        public abstract double AdditionalMechanizationProfit { get; set; }
        public abstract double AdditionalCustomResource01Profit { get; set; }
        public abstract double AdditionalCustomResource02Profit { get; set; }
        public abstract double AdditionalCustomResource03Profit { get; set; }
        public abstract double AdditionalCustomResource04Profit { get; set; }
        public abstract double AdditionalCustomResource05Profit { get; set; }
        public abstract double AdditionalOtherProfit { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Does nothing by default. ProfitModel overrides it to announce its rate again, while
        /// FullProfitModel keeps this empty version, so calling Raise on a full model has no
        /// effect.
        /// </summary>
        public virtual void Raise()
        {
        }

        #endregion
    }

    /// <summary>
    /// Single-rate model in which one value, Profit, stands for every category.
    /// </summary>
    [Serializable]
    public class ProfitModel : ProfitBase
    {
        #region Поля

        /// <summary>
        /// The only stored rate; every category getter below reads it.
        /// </summary>
        private double _profit;

        #endregion

        #region Свойства
        
        public double Profit
        {
            get => _profit;
            // Passes value >= 0 as the condition to SetPropertyIf. The condition is true for 0 and
            // for 12.5, and false for any negative value such as -1.
            set => SetPropertyIf(value >= 0, ref _profit, value, nameof(Profit));
        }

        /// <summary>
        /// All eighteen category properties read _profit and have empty setters. For example,
        /// setting DirectMaterialProfit = 20 after Profit = 12.5 is silently discarded, and the
        /// getter still returns 12.5. XmlSerializer also writes these public properties out, but on
        /// reading they reach the empty setters, so only the Profit element restores the rate.
        /// </summary>
        public override double DirectWorkProfit { get => _profit; set {} }

        public override double DirectMaterialProfit { get => _profit; set {} }
        public override double DirectMechanizationProfit { get => _profit; set {} }
        public override double DirectCustomResource01Profit { get => _profit; set {} }
        public override double DirectCustomResource02Profit { get => _profit; set {} }
        public override double DirectCustomResource03Profit { get => _profit; set {} }
        public override double DirectCustomResource04Profit { get => _profit; set {} }
        public override double DirectCustomResource05Profit { get => _profit; set {} }
        public override double DirectOtherProfit { get => _profit; set {} }

        public override double AdditionalWorkProfit { get => _profit; set {} }
        public override double AdditionalMaterialProfit { get => _profit; set {} }
        public override double AdditionalMechanizationProfit { get => _profit; set {} }
        public override double AdditionalCustomResource01Profit { get => _profit; set {} }
        public override double AdditionalCustomResource02Profit { get => _profit; set {} }
        public override double AdditionalCustomResource03Profit { get => _profit; set {} }
        public override double AdditionalCustomResource04Profit { get => _profit; set {} }
        public override double AdditionalCustomResource05Profit { get => _profit; set {} }
        public override double AdditionalOtherProfit { get => _profit; set {} }

        #endregion

        #region Методы

        /// <summary>
        /// Only Profit is announced. The eighteen category properties that mirror it get no
        /// notification of their own from this method.
        /// </summary>
        public override void Raise()
        {
            OnPropertyChanged(nameof(Profit));
        }

        /// <summary>
        /// Copies the one rate through the Profit setter, so the copy passes the same non-negative
        /// condition, and its category values follow from it.
        /// </summary>
        public override object Clone()
        {
            return new ProfitModel {Profit = Profit};
        }

        /// <summary>
        /// Typed copy that hides the base CloneThis. The cast cannot fail because Clone above
        /// always returns a ProfitModel.
        /// </summary>
        public new ProfitModel CloneThis()
        {
            return (ProfitModel) Clone();
        }

        #endregion
    }
}
