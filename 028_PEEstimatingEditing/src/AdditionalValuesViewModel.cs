/*
 * Backs the additional values tab: the estimate's additional-cost percentages for work, materials,
 * mechanization and other resources, its profit and the percentages of its add-ons. The model keeps
 * them as fractions (0.8 is 80 %); the tab shows percents. A new rate recalculates the estimate and
 * records one undo step; a new add-on percentage changes only the totals.
 */
using PECore;
using PEModel;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PEEstimatingEditing
{
    public class AdditionalValuesViewModel : ViewModelBase
    {
        public EstimatingModel EstimatingModel { get; private set; }

        private AdditionalValuesModel AdditionalValues => EstimatingModel.AdditionalValues;

        public double WorkRate
        {
            get => AdditionalValues.WorkRate * 100;
            set => ChangeRates(() => AdditionalValues.WorkRate = value / 100);
        }

        public double MaterialRate
        {
            get => AdditionalValues.MaterialRate * 100;
            set => ChangeRates(() => AdditionalValues.MaterialRate = value / 100);
        }

        public double MechanizationRate
        {
            get => AdditionalValues.MechanizationRate * 100;
            set => ChangeRates(() => AdditionalValues.MechanizationRate = value / 100);
        }

        public double OtherRate
        {
            get => AdditionalValues.OtherRate * 100;
            set => ChangeRates(() => AdditionalValues.OtherRate = value / 100);
        }

        /// <summary>
        /// Общата печалба за сметката. Печалба по видове ресурси се заменя с обща при промяна.
        /// </summary>
        public double Profit
        {
            get => AdditionalValues.Profit == null ? 0 : AdditionalValues.Profit.DirectWorkProfit * 100;
            set => ChangeRates(() =>
            {
                if (AdditionalValues.Profit is ProfitModel profit)
                    profit.Profit = value / 100;
                else
                    AdditionalValues.Profit = new ProfitModel { Profit = value / 100 };
            });
        }

        /// <summary>Начисленията на сметката с процентите им.</summary>
        public ObservableCollection<AddonValue> AddOns { get; private set; }

        public AdditionalValuesViewModel(EstimatingModel estimatingModel)
        {
            EstimatingModel = estimatingModel;
            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;
            AddOns = new ObservableCollection<AddonValue>();
            LoadAddOns();
        }

        /// <summary>
        /// An opened file or an undo step replaces the additional values and the add-ons, so the tab
        /// reads them again.
        /// </summary>
        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EstimatingModel.AdditionalValues))
                OnPropertysChanged(nameof(WorkRate), nameof(MaterialRate), nameof(MechanizationRate), nameof(OtherRate), nameof(Profit));
            if (e.PropertyName == nameof(EstimatingModel.AddOns))
                LoadAddOns();
        }

        private void LoadAddOns()
        {
            AddOns.Clear();
            if (EstimatingModel.AddOns != null)
                foreach (AddonModel addon in EstimatingModel.AddOns)
                    AddOns.Add(new AddonValue(this, addon));
        }

        private void ChangeRates(System.Action change)
        {
            TryExecute.ThisCode(() =>
            {
                change();
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
            OnPropertysChanged(nameof(WorkRate), nameof(MaterialRate), nameof(MechanizationRate), nameof(OtherRate), nameof(Profit));
        }

        private void AddonChanged()
        {
            EstimatingModel.RaiseResults();
            EstimatingModel.IsModelChanged = true;
            UndoRedoExtension.AddChange();
        }

        /// <summary>Начисление с процента си в проценти.</summary>
        public class AddonValue : ViewModelBase
        {
            private readonly AdditionalValuesViewModel _owner;

            public AddonModel Addon { get; private set; }

            public double Percent
            {
                get => Addon.Percentege * 100;
                set
                {
                    Addon.Percentege = value / 100;
                    OnPropertyChanged();
                    _owner.AddonChanged();
                }
            }

            public AddonValue(AdditionalValuesViewModel owner, AddonModel addon)
            {
                _owner = owner;
                Addon = addon;
            }
        }
    }
}
