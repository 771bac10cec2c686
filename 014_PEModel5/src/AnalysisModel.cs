/*
 * Holds one cost analysis: a list of resources plus the overhead and profit settings that apply to
 * it. Every price, time and profit figure is computed on each read from the current resources and
 * AdditionalValues, with no stored totals. Each resource kind is filtered out of the list, summed,
 * given its own overhead rate, and combined through AnalysisCalculator. Because the figures have
 * no backing fields, RaiseAll has to be called whenever inputs change so that bound views re-read
 * them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PECore;

namespace PEModel5
{
    [Serializable]
    public class AnalysisModel : ModelBase
    {
        #region BackingFields
        /// <summary>
        /// Serialized list of resources; read it through Resources rather than directly so that
        /// null entries are filled.
        /// </summary>
        private ObservableCollection<ResourceModel> _resources;
        private AdditionalValuesModel _additionalValues;
        private bool _haveCustomAdditionalValues;
        private string _code;
        #endregion BackingFields

        #region Properties
        public ObservableCollection<ResourceModel> Resources
        {
            get
            {
                // Null entries are filled before the list is returned, so the LINQ filters in the
                // price getters never meet a null item.
                if (ResourceCollectionHelper.ContainsNullableResources(_resources))
                {
                    ResourceCollectionHelper.FillNullableResources(_resources);
                }
                return _resources;
            }
            set
            {
                // Replacing the collection raises every derived figure through RaiseAll.
                SetProperty(ref _resources, value, RaiseAll, nameof(Resources));
            }
        }
        public bool HaveCustomAdditionalVales
        {
            get { return _haveCustomAdditionalValues; }
            set
            {
                SetProperty(ref _haveCustomAdditionalValues, value, () =>
                {
                    // Turning the flag on gives this analysis its own copy of the current values,
                    // so later edits do not reach a shared instance. Turning it off, or having no
                    // values, starts again from the factory's values.
                    AdditionalValues = value
                    && AdditionalValues != null
                    ? AdditionalValues.CloneThis()
                    : AdditionalValuesFactory.CreateAdditionalValuesModel();

                    // Only the custom case re-announces the inner values, because the copy has the
                    // same numbers but bound views must switch to the new object.
                    if (value)
                        AdditionalValues.RaiseAll();

                    RaiseAll();
                }, nameof(HaveCustomAdditionalVales));
            }
        }
        public AdditionalValuesModel AdditionalValues
        {
            get { return _additionalValues; }
            // Replacing the settings object re-raises every figure, since all additional prices
            // and the profit depend on its rates.
            set { SetProperty(ref _additionalValues, value, RaiseAll, nameof(AdditionalValues)); }
        }
        public string Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value, nameof(Code)); }
        }
        public double DirectPrice
        {
            get {
                // A null list yields 0 here and in ExecutionTime and UnitsPer8h, instead of
                // failing inside the per-kind getters.
                if (_resources == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateDirectPrice(DirectPriceForWork,
                    DirectPriceForMaterial, DirectPriceForMechanization,
                    DirectPriceForCustomResource01,
                    DirectPriceForCustomResource02,
                    DirectPriceForCustomResource03,
                    DirectPriceForCustomResource04,
                    DirectPriceForCustomResource05,
                    DirectPriceForOther);
            }
        }
        public double DirectPriceForWork
        {
            get
            {
                // Every per-kind getter follows the same pattern: keep resources of one
                // ResourceType, take each computed Price, and pass the array to
                // CalculateSubDirectPrice. A kind with no resources passes an empty array.
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.Work).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForMaterial
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.Material).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForMechanization
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.Mechanization).Select(x => x.Price).ToArray());
            }
        }

        public double DirectPriceForCustomResource01 {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.CustomType01).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForCustomResource02 {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.CustomType02).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForCustomResource03 {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.CustomType03).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForCustomResource04 {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.CustomType04).Select(x => x.Price).ToArray());
            }
        }
        public double DirectPriceForCustomResource05 {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.CustomType05).Select(x => x.Price).ToArray());
            }
        }

        public double DirectPriceForOther
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources
                    .Where(x => x.ResourceType == ResourceType.Other).Select(x => x.Price).ToArray());
            }
        }
        public double AdditionalPrice
        {
            get
            {
                // Sums the nine per-kind overhead amounts; with no AdditionalValues each of them
                // is 0.
                return AnalysisCalculator.CalculateAdditionalPrice(AdditionalPriceForWork,
                AdditionalPriceForMaterial, AdditionalPriceForMechanization,
                AdditionalPriceForCustomResource01,
                AdditionalPriceForCustomResource02,
                AdditionalPriceForCustomResource03,
                AdditionalPriceForCustomResource04,
                AdditionalPriceForCustomResource05,
                AdditionalPriceForOther);
            }
        }
        public double AdditionalPriceForWork
        {
            get
            {
                // Without settings there is no rate to apply, so the overhead for this kind is 0
                // regardless of its direct price.
                if (AdditionalValues == null)
                {
                    return 0;
                }

                // Overhead for each kind is its own direct subtotal combined with that kind's
                // rate, so labour, materials, machinery, custom and other kinds can carry
                // different rates.
                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForWork,
                    AdditionalValues.WorkRate);
            }
        }
        public double AdditionalPriceForMaterial
        {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForMaterial,
                    AdditionalValues.MaterialRate);
            }
        }
        public double AdditionalPriceForMechanization
        {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForMechanization,
                    AdditionalValues.MechanizationRate);
            }
        }
        public double AdditionalPriceForCustomResource01 {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForCustomResource01,
                    AdditionalValues.CustomRate01);
            }
        }
        public double AdditionalPriceForCustomResource02 {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForCustomResource02,
                    AdditionalValues.CustomRate02);
            }
        }
        public double AdditionalPriceForCustomResource03 {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForCustomResource03,
                    AdditionalValues.CustomRate03);
            }
        }
        public double AdditionalPriceForCustomResource04 {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForCustomResource04,
                    AdditionalValues.CustomRate04);
            }
        }
        public double AdditionalPriceForCustomResource05 {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForCustomResource05,
                    AdditionalValues.CustomRate05);
            }
        }
        public double AdditionalPriceForOther
        {
            get
            {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                return AnalysisCalculator.CalculateSubAdditionalPrice(DirectPriceForOther,
                    AdditionalValues.OtherRate);
            }
        }
        public double ExecutionTime
        {
            get
            {
                if (_resources == null)
                {
                    return 0;
                }

                // Only labour quantities feed the execution time; materials, machinery and the
                // other kinds have no effect on it.
                return AnalysisCalculator.CalculateExecutionTime(
                    Resources.Where(x => x.ResourceType == ResourceType.Work).Select(x => x.Quantity).ToArray());
            }
        }
        public double UnitsPer8h
        {
            get {
                if (_resources == null)
                {
                    return 0;
                }

                // Derived solely from ExecutionTime, so it changes whenever labour quantities
                // change.
                return AnalysisCalculator.CalcultateUnitPer8h(ExecutionTime);
            }
        }
        public double UnitPrice
        {
            get {
                // Unit price without profit: direct price plus overhead.
                return AnalysisCalculator.CalculateUnitPrice(DirectPrice, AdditionalPrice);
            }
        }
        public double UnitProfit
        {
            get {
                if (AdditionalValues == null)
                {
                    return 0;
                }

                // Profit is nullable; no profit setting gives a profit of 0 rather than an error.
                if (AdditionalValues.Profit == null)
                {
                    return 0;
                }

                // Receives every direct and every additional subtotal separately, together with
                // the profit setting.
                return AnalysisCalculator.CalculateUnitProfit(
                    DirectPriceForWork, DirectPriceForMaterial,
                    DirectPriceForMechanization,
                    DirectPriceForCustomResource01,
                    DirectPriceForCustomResource02,
                    DirectPriceForCustomResource03,
                    DirectPriceForCustomResource04,
                    DirectPriceForCustomResource05,
                    DirectPriceForOther,
                    AdditionalPriceForWork, AdditionalPriceForMaterial,
                    AdditionalPriceForMechanization, 
                    AdditionalPriceForCustomResource01,
                    AdditionalPriceForCustomResource02,
                    AdditionalPriceForCustomResource03,
                    AdditionalPriceForCustomResource04,
                    AdditionalPriceForCustomResource05,
                    AdditionalPriceForOther,
                    AdditionalValues.Profit);
            }
        }
        public double UnitPriceWithProfit
        {
            // Built from UnitPrice and UnitProfit, so both missing settings and missing profit
            // simply reduce it to UnitPrice combined with 0.
            get { return AnalysisCalculator.ClalculateUnitPriceWithProfit(UnitPrice, UnitProfit); }
        }
        #endregion Properties

        #region Constructor
        public AnalysisModel()
        {
            // The settings are assigned through the property, but the list is assigned to the
            // field directly, bypassing the setter and its RaiseAll.
            AdditionalValues = new AdditionalValuesModel();
            _resources = new ObservableCollection<ResourceModel>();
        }

        #endregion Constructor

        #region Methods
        public void RaiseAll()
        {
            // Raises change notifications for the computed figures, which have no backing fields
            // and would otherwise never notify. "Profit" is a plain string because this class
            // declares no property of that name.
            OnPropertysChanged(
                nameof(Code),
                nameof(DirectPrice),
                nameof(DirectPriceForWork),
                nameof(DirectPriceForMaterial),
                nameof(DirectPriceForMechanization),
                nameof(DirectPriceForOther),
                nameof(AdditionalPrice),
                nameof(AdditionalPriceForWork),
                nameof(AdditionalPriceForMaterial),
                nameof(AdditionalPriceForMechanization),
                nameof(AdditionalPriceForOther),
                nameof(ExecutionTime),
                nameof(UnitsPer8h),
                nameof(UnitPrice),
                nameof(UnitProfit),
                nameof(UnitPriceWithProfit),
                nameof(HaveCustomAdditionalVales),
                "Profit"
                );

            // Inner settings are re-raised too, so views bound to rates refresh together with the
            // totals.
            if (AdditionalValues != null)
            {
                AdditionalValues.RaiseAll();
            }
        }


        /// <summary>
        /// Pushes shared settings into this analysis. An analysis with custom values keeps them;
        /// the rest take the passed instance itself, not a copy, so later edits to it are seen
        /// here.
        /// </summary>
        public void DeepUpdate(AdditionalValuesModel additionalValues)
        {
            if (!HaveCustomAdditionalVales)
            {
                AdditionalValues = additionalValues;
            }

            RaiseAll();
        }

        public override object Clone()
        {
            // The flag is set after AdditionalValues so that its change handler works on the
            // already copied values. A missing settings object becomes a new default one in the
            // copy.
            var clone = new AnalysisModel()
            {
                AdditionalValues = AdditionalValues == null
                    ? new AdditionalValuesModel()
                    : AdditionalValues.CloneThis(),
                Code = Code,
                HaveCustomAdditionalVales = HaveCustomAdditionalVales
            };

            // Each resource is cloned one by one, so the copy's list and its items can be edited
            // without touching this analysis.
            foreach (var resource in Resources)
            {
                clone.Resources.Add((ResourceModel)resource.Clone());
            }

            return clone;
        }

        public AnalysisModel CloneThis()
        {
            // Typed shortcut for Clone.
            return (AnalysisModel)Clone();
        }

        #endregion Methods
    }
}
