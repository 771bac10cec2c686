/*
 * Cost model of one analysis: a list of resources plus a rate set, from which every price is
 * derived on each read rather than stored. Per-type direct prices come from resource prices
 * filtered by ResourceType, and per-type additional prices apply the matching rate to them. Unit
 * price combines the two totals, and profit follows from unit price and ProfitRate. The Resources
 * getter repairs null entries before handing the list out, and setting Resources or
 * AdditionalValues calls RaiseAll so that derived values are re-announced.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
#pragma warning disable 1591

namespace PEModel4
{
    [Serializable]
    public class AnalysisModel : ModelBase
    {
        #region members
        /// <summary>
        /// Created empty by the constructor; it becomes null only if null is assigned through the
        /// setter, and several totals check for that.
        /// </summary>
        private ObservableCollection<ResourceModel> _resources;
        /// <summary>
        /// Starts null; until it is set, every additional price is 0 and profit uses a rate of 0.
        /// </summary>
        private AdditionalValuesModel _additionalValues;
        #endregion


        #region properties
        public ObservableCollection<ResourceModel> Resources
        {
            get
            {
                // Null entries are swapped in place for new resources on every read, so code
                // iterating Resources never meets a null item; a null list passes through
                // unchanged.
                if (ResourceCollectionHelper.ContainsNullableResources(_resources))
                {
                    ResourceCollectionHelper.FillNullableResources(_resources);
                }

                return _resources;
            }

            // SetProperty receives RaiseAll as callback, so replacing the list re-announces the
            // derived totals.
            set { SetProperty(ref _resources, value, RaiseAll); }
        }



        public AdditionalValuesModel AdditionalValues
        {
            get { return _additionalValues; }
            set { SetProperty(ref _additionalValues, value, RaiseAll); }
        }



        /// <summary>
        /// Директна цена на анализ
        /// </summary>
        public double DirectPrice
        {
            get
            {
                // Returns 0 for a missing list before touching the per-type totals, which read
                // Resources directly.
                if (_resources == null) return 0;
                return AnalysisCalculator.CalculateDirectPrice(this.DirectPriceForWork,
                                                                this.DirectPriceForMaterial,
                                                                this.DirectPriceForMechanization,
                                                                this.DirectPriceForOther);
            }
        }

        public double DirectPriceForWork
        {
            get
            {
                // Selects the Work resources and takes each one's Price, derived from quantity, K
                // and unit price through ResourceCalculator. The array, possibly empty, goes to
                // CalculateSubDirectPrice, and the three properties below do the same for their
                // own type.
                return AnalysisCalculator.CalculateSubDirectPrice(Resources.Where(x => x.ResourceType == ResourceType.Work).Select(x => x.Price).ToArray());
            }
        }

        public double DirectPriceForMaterial
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources.Where(x => x.ResourceType == ResourceType.Material).Select(x => x.Price).ToArray());
            }
        }

        public double DirectPriceForMechanization
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources.Where(x => x.ResourceType == ResourceType.Mechanization).Select(x => x.Price).ToArray());
            }
        }

        public double DirectPriceForOther
        {
            get
            {
                return AnalysisCalculator.CalculateSubDirectPrice(Resources.Where(x => x.ResourceType == ResourceType.Other).Select(x => x.Price).ToArray());
            }
        }



        /// <summary>
        /// Допълнителна цена на анализав
        /// </summary>
        public double AdditionalPrice
        {
            get
            {
                return AnalysisCalculator.CalculateAdditionalPrice(this.AdditionalPriceForWork,
                                                                    this.AdditionalPriceForMaterial,
                                                                    this.AdditionalPriceForMechanization,
                                                                    this.AdditionalPriceForOther);
            }
        }

        public double AdditionalPriceForWork
        {
            get
            {
                // Without a rate set each additional price is 0. Otherwise the work direct price
                // and WorkRate go to CalculateSubAdditionalPrice, and the three properties below
                // pair their type's direct price with its own rate.
                if (AdditionalValues == null) return 0;
                return AnalysisCalculator.CalculateSubAdditionalPrice(this.DirectPriceForWork, this.AdditionalValues.WorkRate);
            }
        }

        public double AdditionalPriceForMaterial
        {
            get
            {
                if (AdditionalValues == null) return 0;
                return AnalysisCalculator.CalculateSubAdditionalPrice(this.DirectPriceForMaterial, this.AdditionalValues.MaterialRate);
            }
        }

        public double AdditionalPriceForMechanization
        {
            get
            {
                if (AdditionalValues == null) return 0;
                return AnalysisCalculator.CalculateSubAdditionalPrice(this.DirectPriceForMechanization, this.AdditionalValues.MechanizationRate);
            }
        }

        public double AdditionalPriceForOther
        {
            get
            {
                if (AdditionalValues == null) return 0;
                return AnalysisCalculator.CalculateSubAdditionalPrice(this.DirectPriceForOther, this.AdditionalValues.OtherRate);
            }
        }



        /// <summary>
        /// Машиновремето от труду с които се изпълнява анлаиза
        /// </summary>
        public double ExecutionTime
        {
            get
            {
                if (_resources == null) return 0;
                // Only the quantities of Work resources count toward execution time; K and all
                // other resource types are left out.
                return AnalysisCalculator.CalculateExecutionTime(Resources.Where(x => x.ResourceType == ResourceType.Work).Select(x => x.Quantity).ToArray());
            }
        }

        /// <summary>
        /// Брой единици получени за 8 часа ефективно работно време
        /// </summary>
        public double UnitsPer8h
        {
            get
            {
                if (_resources == null) return 0;
                // Derived from ExecutionTime alone, so it changes only when work quantities
                // change.
                return AnalysisCalculator.CalcultateUnitPer8h(this.ExecutionTime);
            }
        }



        public double UnitPrice
        {
            get
            {
                // The whole chain is recomputed on each read: DirectPrice and AdditionalPrice each
                // reread the resources, so reading UnitPriceWithProfit walks the list many times.
                return AnalysisCalculator.CalculateUnitPrice(this.DirectPrice, this.AdditionalPrice);
            }
        }

        public double UnitProfit
        {
            get
            {
                // A missing rate set counts as a profit rate of 0.
                double profitRate = AdditionalValues == null ? 0 : AdditionalValues.ProfitRate;
                return AnalysisCalculator.CalculateUnitProfit(this.UnitPrice, profitRate);
            }
        }

        public double UnitPriceWithProfit
        {
            get
            {
                return AnalysisCalculator.ClalculateUnitPriceWithProfit(this.UnitPrice, this.UnitProfit);
            }
        }
        #endregion


        #region methods

        public AnalysisModel()
        {
            // Only the resource list is created; AdditionalValues stays null.
            _resources = new ObservableCollection<ResourceModel>();
        }

        public void RaiseResources()
        {
            // Raises change notices for Resources and two further names without touching any data.
            OnPropertysChanged("Resources", "Notes", "ExportNotes");
        }

        public void RaiseAll()
        {
            // Announces the derived price, time and output names so that listeners reread them; no
            // data changes.
            OnPropertysChanged(
                //Analysis
                "DirectPrice", "DirectPriceForWork", "DirectPriceForMaterial",
                "DirectPriceForMechanization", "DirectPriceForOther",
                "AdditionalPrice", "AdditionalPriceForWork",
                "AdditionalPriceForMaterial", "AdditionalPriceForMechanization",
                "AdditionalPriceForOther", "ExecutionTime", "UnitsPer8h",
                "UnitPrice", "UnitProfit", "UnitPriceWithProfit");
        }

        public void DeepUpdate(AdditionalValuesModel additionalValues)
        {
            // Writes the field directly rather than through the setter and stores the given
            // instance itself, not a copy. It then raises the derived-value notices, but raises
            // none for AdditionalValues itself.
            _additionalValues = additionalValues;
            RaiseAll();
        }

        public override object Clone()
        {
            AnalysisModel result = new AnalysisModel();
            // A missing rate set becomes a fresh default one in the copy, so a cloned analysis
            // always has AdditionalValues.
            result.AdditionalValues = AdditionalValues == null ? new AdditionalValuesModel() : AdditionalValues.CloneThis();
            // Reading Resources here first replaces any null entries in the source list; each
            // resource is then cloned, so the copy shares no ResourceModel with the original.
            foreach (var item in this.Resources)
            {
                result.Resources.Add(item.Clone() as ResourceModel);
            }
            return result;
        }

        public AnalysisModel CloneThis()
        {
            return this.Clone() as AnalysisModel;
        }
        #endregion
    }


}
