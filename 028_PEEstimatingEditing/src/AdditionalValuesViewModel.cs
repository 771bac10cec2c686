/*
 * Backs the additional values tab: the estimate's additional-cost percentages for work, materials,
 * mechanization, the named custom resource types and other resources, its profit and the
 * percentages of its add-ons. The model keeps them as fractions (0.8 is 80 %); the tab shows
 * percents. With "Спец." on, the selected row's analysis has its own copy of the values and the
 * boxes edit that copy. A new rate recalculates the estimate and records one undo step; a new
 * add-on percentage changes only the totals. The profit and add-on dialogs edit copies that are
 * applied on accept.
 */
using PECore;
using PEEstimatingEditing.AddonsDefinitionDialog;
using PEEstimatingEditing.ProfitDefinitionDialog;
using PEModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PEEstimatingEditing
{
    public class AdditionalValuesViewModel : ViewModelBase
    {
        public EstimatingModel EstimatingModel { get; private set; }

        /// <summary>Избраният ред с анализ, на който може да се дадат собствени стойности.</summary>
        private RowModel SelectedAnalysedRow => EstimatingModel.SelectedRow is RowModel row && row.RowAnalisys != null ? row : null;

        /// <summary>Стойностите, които кутиите редактират: на избрания ред при "Спец.", иначе на сметката.</summary>
        private AdditionalValuesModel AdditionalValues => IsRowSpecific ? SelectedAnalysedRow.RowAnalisys.AdditionalValues : EstimatingModel.AdditionalValues;

        public bool CanBeRowSpecific => SelectedAnalysedRow != null;

        /// <summary>"Спец.": избраният ред има собствени допълнителни стойности и печалба.</summary>
        public bool IsRowSpecific
        {
            get => CanBeRowSpecific && SelectedAnalysedRow.RowAnalisys.HaveCustomAdditionalVales;
            set
            {
                if (CanBeRowSpecific)
                    ChangeRates(() => SelectedAnalysedRow.RowAnalisys.HaveCustomAdditionalVales = value);
            }
        }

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

        /// <summary>Процентите на потребителските типове ресурси, само на именуваните.</summary>
        public ObservableCollection<CustomRateValue> CustomRates { get; private set; }

        /// <summary>Начисленията на сметката с процентите им.</summary>
        public ObservableCollection<AddonValue> AddOns { get; private set; }

        public HomeCommand ProfitDefinitionCommand { get; private set; }
        public HomeCommand AddonsDefinitionCommand { get; private set; }

        public AdditionalValuesViewModel(EstimatingModel estimatingModel)
        {
            EstimatingModel = estimatingModel;
            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;
            CustomRates = new ObservableCollection<CustomRateValue>();
            AddOns = new ObservableCollection<AddonValue>();
            LoadCustomRates();
            LoadAddOns();
            ProfitDefinitionCommand = new HomeCommand(ProfitDefinitionExecute);
            AddonsDefinitionCommand = new HomeCommand(AddonsDefinitionExecute);
        }

        /// <summary>
        /// An opened file or an undo step replaces the additional values, the custom types and the
        /// add-ons, and another selected row may have its own values, so the tab reads them again.
        /// </summary>
        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EstimatingModel.AdditionalValues) || e.PropertyName == nameof(EstimatingModel.SelectedRow))
                RaiseValues();
            if (e.PropertyName == nameof(EstimatingModel.CustomResourcesModel))
                LoadCustomRates();
            if (e.PropertyName == nameof(EstimatingModel.AddOns))
                LoadAddOns();
        }

        private void RaiseValues()
        {
            OnPropertysChanged(nameof(WorkRate), nameof(MaterialRate), nameof(MechanizationRate), nameof(OtherRate), nameof(Profit),
                nameof(IsRowSpecific), nameof(CanBeRowSpecific));
            foreach (CustomRateValue rate in CustomRates)
                rate.OnPropertyChanged(nameof(CustomRateValue.Rate));
        }

        private void LoadCustomRates()
        {
            CustomRates.Clear();
            CustomResourcesModel types = EstimatingModel.CustomResourcesModel;
            if (types == null)
                return;
            AddCustomRate(types.CustomType01, values => values.CustomRate01, (values, rate) => values.CustomRate01 = rate);
            AddCustomRate(types.CustomType02, values => values.CustomRate02, (values, rate) => values.CustomRate02 = rate);
            AddCustomRate(types.CustomType03, values => values.CustomRate03, (values, rate) => values.CustomRate03 = rate);
            AddCustomRate(types.CustomType04, values => values.CustomRate04, (values, rate) => values.CustomRate04 = rate);
            AddCustomRate(types.CustomType05, values => values.CustomRate05, (values, rate) => values.CustomRate05 = rate);
        }

        private void AddCustomRate(string name, Func<AdditionalValuesModel, double> get, Action<AdditionalValuesModel, double> set)
        {
            if (!string.IsNullOrEmpty(name))
                CustomRates.Add(new CustomRateValue(this, name, get, set));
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
            RaiseValues();
        }

        private void ProfitDefinitionExecute()
        {
            var viewModel = new ProfitDefinitionViewModel(AdditionalValues.Profit, EstimatingModel.CustomResourcesModel);
            string subtitle = IsRowSpecific ? "Прилага се към избрания ред" : "Прилага се към цялата сметка";
            if (new ProfitDefinitionDialog.ProfitDefinitionDialog(viewModel, subtitle).ShowDialog() == true)
                ApplyProfit(viewModel.Profit);
        }

        /// <summary>Задава дефинираната печалба на сметката или на реда със собствени стойности.</summary>
        public void ApplyProfit(ProfitBase profit)
        {
            ChangeRates(() => AdditionalValues.Profit = profit);
        }

        private void AddonsDefinitionExecute()
        {
            var viewModel = new AddonsDefinitionViewModel(EstimatingModel.AddOns);
            if (new AddonsDefinitionDialog.AddonsDefinitionDialog(viewModel).ShowDialog() == true)
                ApplyAddons(viewModel.Addons);
        }

        /// <summary>Заменя начисленията на сметката с дефинираните в диалога.</summary>
        public void ApplyAddons(IEnumerable<AddonModel> addons)
        {
            EstimatingModel.AddOns = new ObservableCollection<AddonModel>(addons);
            AddonChanged();
        }

        private void AddonChanged()
        {
            EstimatingModel.RaiseResults();
            EstimatingModel.IsModelChanged = true;
            UndoRedoExtension.AddChange();
        }

        /// <summary>Процентът на един потребителски тип ресурси в стойностите, които кутиите редактират.</summary>
        public class CustomRateValue : ViewModelBase
        {
            private readonly AdditionalValuesViewModel _owner;
            private readonly Func<AdditionalValuesModel, double> _get;
            private readonly Action<AdditionalValuesModel, double> _set;

            public string Name { get; private set; }

            public double Rate
            {
                get => _get(_owner.AdditionalValues) * 100;
                set => _owner.ChangeRates(() => _set(_owner.AdditionalValues, value / 100));
            }

            public CustomRateValue(AdditionalValuesViewModel owner, string name, Func<AdditionalValuesModel, double> get, Action<AdditionalValuesModel, double> set)
            {
                _owner = owner;
                Name = name;
                _get = get;
                _set = set;
            }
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
