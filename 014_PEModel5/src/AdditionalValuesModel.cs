/*
 * Holds surcharge percentages for work, material, mechanization, five custom resource kinds and
 * other resources, plus a profit model of one of several ProfitBase types. Every rate setter
 * passes the value >= 0 condition to SetPropertyIf. RaiseAll re-announces all rates and asks the
 * profit to raise its own. Clone copies the rates and, for three known profit types, a cloned
 * profit.
 */
using System;
using PECore;

namespace PEModel5
{
	/// <summary>
	/// Модел, за конвертиране и задаване на проценти върху трите вида ресурси.
	/// Резултата е сезонно-зимно причисляване към направата на сеч, зидария и т.н.
	/// </summary>
	[Serializable]
	public class AdditionalValuesModel: ModelBase
	{
        #region Fields

        /// <summary>
        /// Общо нарастване на труд. В проценти.
        /// </summary>
        private double workRate;

		/// <summary>
		/// Общо нарастване на материали. В проценти.
		/// </summary>
		private double materialRate;

		/// <summary>
		/// Общо нарастване на механизацията. В проценти.
		/// </summary>
		private double mechanizationRate;

		/// <summary>
		/// Общо нарастване на Custom01. В проценти.
		/// </summary>
		private double customResource01Rate;

		/// <summary>
		/// Общо нарастване на Custom02. В проценти.
		/// </summary>
		private double customResource02Rate;

		/// <summary>
		/// Общо нарастване на Custom03. В проценти.
		/// </summary>
		private double customResource03Rate;

		/// <summary>
		/// Общо нарастване на Custom04. В проценти.
		/// </summary>
		private double customResource04Rate;

		/// <summary>
		/// Общо нарастване на Custom05. В проценти.
		/// </summary>
		private double customResource05Rate;

		/// <summary>
		/// Общо нарастване на други. В проценти.
		/// </summary>
		private double otherRate;

		/// <summary>
		/// Печалба.
		/// </summary>
		private ProfitBase profit;
        #endregion

        #region Properties

        /// <summary>
        /// Общо нарастване на труд. В проценти.
        /// </summary>
        public double WorkRate
        {
            get
            {
                return workRate;
            }
            set
            {
                // The value >= 0 condition is false for negative numbers and for NaN, so those
                // never qualify; positive infinity does qualify.
                SetPropertyIf(value >= 0, ref workRate, value);
            }
		}

		/// <summary>
		/// Общо нарастване на материали. В проценти.
		/// </summary>
		public double MaterialRate
		{
			get
			{
				return materialRate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref materialRate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на механизацията. В проценти.
		/// </summary>
		public double MechanizationRate
		{
			get
			{
				return mechanizationRate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref mechanizationRate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на Custom01. В проценти.
		/// </summary>
		public double CustomRate01
		{
			get
			{
				return customResource01Rate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref customResource01Rate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на Custom02. В проценти.
		/// </summary>
		public double CustomRate02
		{
			get
			{
				return customResource02Rate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref customResource02Rate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на Custom03. В проценти.
		/// </summary>
		public double CustomRate03
		{
			get
			{
				return customResource03Rate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref customResource03Rate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на Custom04. В проценти.
		/// </summary>
		public double CustomRate04
		{
			get
			{
				return customResource04Rate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref customResource04Rate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на Custom05. В проценти.
		/// </summary>
		public double CustomRate05
		{
			get
			{
				return customResource05Rate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref customResource05Rate, value);
			}
		}

		/// <summary>
		/// Общо нарастване на други. В проценти.
		/// </summary>
		public double OtherRate
		{
			get
			{
				return otherRate;
			}
			set
			{
				SetPropertyIf(value >= 0, ref otherRate, value);
			}
		}

		/// <summary>
		/// Печалба.
		/// </summary>
		public ProfitBase Profit
		{
			get
			{
				return profit;
			}
			set
			{
				// Profit is not range-checked and may be null; RaiseAll and Clone both allow for
				// null.
				SetProperty(ref profit, value);
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Създава модел за нарастване на ресурси.
		/// </summary>
		public AdditionalValuesModel()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Оповестява за цялата дата промяна.
		/// </summary>
		public void RaiseAll()
		{
			// The names must match the property names exactly or listeners miss the update; Profit
			// is not in this list, and its notifications come from Profit.Raise below.
			OnPropertysChanged("WorkRate", "MaterialRate", "MechanizationRate", "CustomRate01", "CustomRate02", 
				"CustomRate03", "CustomRate04", "CustomRate05", "OtherRate");

			// A null profit is skipped, so RaiseAll works on a model without profit.
			if (Profit != null)
			{
				Profit.Raise();
			}
		}

		/// <summary>
		/// Създава deep копие.
		/// </summary>
		public override object Clone()
		{
			AdditionalValuesModel values = new AdditionalValuesModel();

			// Profit is copied only for these three concrete types, each through its own
			// CloneThis; any other ProfitBase subtype, or a null profit, leaves the copy's Profit
			// null. The checks run in sequence, so if an object matched more than one test, the
			// last matching clone would be kept.
			if (profit is ProfitModel)
			{
				values.Profit = ((ProfitModel)profit).CloneThis();
			}

			if (profit is AdvancedProfitModel)
			{
				values.Profit = ((AdvancedProfitModel)profit).CloneThis();
			}

			if (profit is FullProfitModel)
			{
				values.Profit = ((FullProfitModel)profit).CloneThis();
			}

			// Rates.
			values.WorkRate = this.WorkRate;
			// Copying through the setters applies the same non-negative guard, which the source
			// values already meet, so they copy unchanged.
			values.MaterialRate = this.MaterialRate;
			values.MechanizationRate = this.MechanizationRate;
			values.CustomRate01 = this.CustomRate01;
			values.CustomRate02 = this.CustomRate02;
			values.CustomRate03 = this.CustomRate03;
			values.CustomRate04 = this.CustomRate04;
			values.CustomRate05 = this.CustomRate05;
			values.OtherRate = this.OtherRate;

			return values;
		}

		/// <summary>
		/// Създава deep копие.
		/// </summary>
		public AdditionalValuesModel CloneThis()
		{
			// Typed wrapper over Clone for callers that need an AdditionalValuesModel.
			return (AdditionalValuesModel)Clone();
		}

		#endregion
    }
}
