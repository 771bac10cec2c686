/*
 * Serializable rate set for an analysis, with overhead rates for work, material, mechanization and
 * other plus a profit rate. AnalysisModel pairs each overhead rate with the direct price of the
 * matching resource type and uses ProfitRate for unit profit.
 */
using PECore;

#pragma warning disable 1591

namespace PEModel4
{
    [System.Serializable]
    public class AdditionalValuesModel : ModelBase
    {
        #region members
        private double workRate;
        private double materialRate;
        private double mechanizationRate;
        private double otherRate;
        private double profitRate;


        #endregion

        //------------------------------------------------------

        #region properties
        public double WorkRate
        {
            get { return workRate; }
            set
            {
                // Each setter passes value >= 0 as the condition to SetPropertyIf, so only
                // non-negative values meet it; NaN fails the comparison as well.
                SetPropertyIf(value >= 0, ref workRate, value);
            }
        }

        public double MaterialRate
        {
            get { return materialRate; }
            set
            {
                SetPropertyIf(value >= 0, ref materialRate, value);
            }
        }

        public double MechanizationRate
        {
            get { return mechanizationRate; }
            set
            {
                SetPropertyIf(value >= 0, ref mechanizationRate, value);
            }
        }

        public double OtherRate
        {
            get { return otherRate; }
            set
            {
                SetPropertyIf(value >= 0, ref otherRate, value);
            }
        }

        public double ProfitRate
        {
            get { return profitRate; }
            set
            {
                SetPropertyIf(value >= 0, ref profitRate, value);
            }
        }
        #endregion

        //----------------------------------------------
        #region methods

        public override object Clone()
        {
            // The copy reads profitRate from the field and the other rates through getters; both
            // give the same values, and as all five are doubles the copy shares nothing with the
            // source.
            return new AdditionalValuesModel()
            {
                ProfitRate = this.profitRate,
                WorkRate = this.WorkRate,
                MaterialRate = this.MaterialRate,
                MechanizationRate = this.MechanizationRate,
                OtherRate = this.OtherRate
            };
        }

        public AdditionalValuesModel CloneThis()
        {
            // Typed shortcut over Clone, which here always builds an AdditionalValuesModel.
            return this.Clone() as AdditionalValuesModel;
        }
        #endregion
    }
}
