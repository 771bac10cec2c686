/*
 * Holds nine profit rates, one for each resource kind plus other, and serves each one as both the
 * direct and the additional rate through ProfitBase's overrides. Each simple setter accepts only
 * values of at least 0 through SetPropertyIf. The Direct and Additional overrides read the same
 * backing fields and have empty setters, so a rate changes only through the simple properties.
 */
using PECore;
using System;

namespace PEModel5
{
    [Serializable]
    public class AdvancedProfitModel : ProfitBase
    {
        private double _workProfit;
        public double WorkProfit
        {
            get => _workProfit;
            // Negative values fail the value >= 0 condition; the same guard is repeated for every
            // rate below.
            set => SetPropertyIf(value >= 0, ref _workProfit, value, nameof(WorkProfit));
        }
        private double _materialProfit;
        public double MaterialProfit
        {
            get => _materialProfit;
            set => SetPropertyIf(value >= 0, ref _materialProfit, value, nameof(MaterialProfit));
        }
        private double _mechanizationProfit;
        public double MechanizationProfit
        {
            get => _mechanizationProfit;
            set => SetPropertyIf(value >= 0, ref _mechanizationProfit, value, nameof(MechanizationProfit));
        }
        /// <summary>
        /// The five custom rates pair with the five custom type slots.
        /// </summary>
        private double _customResource01Profit;
        public double CustomResource01Profit
        {
            get => _customResource01Profit;
            set => SetPropertyIf(value >= 0, ref _customResource01Profit, value, nameof(CustomResource01Profit));
        }
        private double _customResource02Profit;
        public double CustomResource02Profit
        {
            get => _customResource02Profit;
            set => SetPropertyIf(value >= 0, ref _customResource02Profit, value, nameof(CustomResource02Profit));
        }
        private double _customResource03Profit;
        public double CustomResource03Profit
        {
            get => _customResource03Profit;
            set => SetPropertyIf(value >= 0, ref _customResource03Profit, value, nameof(CustomResource03Profit));
        }
        private double _customResource04Profit;
        public double CustomResource04Profit
        {
            get => _customResource04Profit;
            set => SetPropertyIf(value >= 0, ref _customResource04Profit, value, nameof(CustomResource04Profit));
        }
        private double _customResource05Profit;
        public double CustomResource05Profit
        {
            get => _customResource05Profit;
            set => SetPropertyIf(value >= 0, ref _customResource05Profit, value, nameof(CustomResource05Profit));
        }
        private double _otherProfit;
        public double OtherProfit
        {
            get => _otherProfit;
            set => SetPropertyIf(value >= 0, ref _otherProfit, value, nameof(OtherProfit));
        }

        /// <summary>
        /// The direct and simple views share one field, so WorkProfit 0.1 gives DirectWorkProfit
        /// 0.1.
        /// </summary>
        public override double DirectWorkProfit
        {
            get => _workProfit;
            // The empty setter discards the value: assigning DirectWorkProfit = 0.3 through a
            // ProfitBase reference leaves WorkProfit at 0.1.
            set { }
        }
        public override double DirectMaterialProfit
        {
            get => _materialProfit;
            set { }
        }
        public override double DirectMechanizationProfit
        {
            get => _mechanizationProfit;
            set { }
        }
        public override double DirectCustomResource01Profit
        {
            get => _customResource01Profit;
            set { }
        }
        public override double DirectCustomResource02Profit
        {
            get => _customResource02Profit;
            set { }
        }
        public override double DirectCustomResource03Profit
        {
            get => _customResource03Profit;
            set { }
        }
        public override double DirectCustomResource04Profit
        {
            get => _customResource04Profit;
            set { }
        }
        public override double DirectCustomResource05Profit
        {
            get => _customResource05Profit;
            set { }
        }

        public override double DirectOtherProfit
        {
            get => _otherProfit;
            set { }
        }

        /// <summary>
        /// The additional block reads the same nine fields as the direct block, so every additional
        /// rate equals its direct counterpart and AdditionalWorkProfit is also 0.1.
        /// </summary>
        public override double AdditionalWorkProfit
        {
            get => _workProfit;
            set { }
        }
        public override double AdditionalMaterialProfit
        {
            get => _materialProfit;
            set { }
        }
        public override double AdditionalMechanizationProfit
        {
            get => _mechanizationProfit;
            set { }
        }
        public override double AdditionalCustomResource01Profit
        {
            get => _customResource01Profit;
            set { }
        }
        public override double AdditionalCustomResource02Profit
        {
            get => _customResource02Profit;
            set { }
        }
        public override double AdditionalCustomResource03Profit
        {
            get => _customResource03Profit;
            set { }
        }
        public override double AdditionalCustomResource04Profit
        {
            get => _customResource04Profit;
            set { }
        }
        public override double AdditionalCustomResource05Profit
        {
            get => _customResource05Profit;
            set { }
        }

        public override double AdditionalOtherProfit
        {
            get => _otherProfit;
            set { }
        }

        /// <summary>
        /// Clone reads the backing fields and writes through the guarded setters; values that
        /// entered through those setters already met value &gt;= 0, so they pass the same check
        /// again.
        /// </summary>
        public override object Clone()
        {
            return new AdvancedProfitModel()
            {
                WorkProfit = this._workProfit,
                MaterialProfit = this._materialProfit,
                MechanizationProfit = this._mechanizationProfit,
                CustomResource01Profit = this._customResource01Profit,
                CustomResource02Profit = this._customResource02Profit,
                CustomResource03Profit = this._customResource03Profit,
                CustomResource04Profit = this._customResource04Profit,
                CustomResource05Profit = this._customResource05Profit,
                OtherProfit = this._otherProfit
            };
        }
        /// <summary>
        /// Returns the result of Clone, already typed as AdvancedProfitModel.
        /// </summary>
        public AdvancedProfitModel CloneThis()
        { return (AdvancedProfitModel)Clone(); }
    }
}
