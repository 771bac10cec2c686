/*
 * Backs the profit definition dialog: the kind of profit (one rate, a rate per resource type, or a
 * rate per resource type for the direct and for the additional costs) and its rates in percents.
 * Each kind has its own model: a copy of the current profit for its kind, a new one for the others.
 * Profit is the chosen kind's model, which the caller applies after OK. Like ProfitHelper, the
 * custom types are listed only when named. OK and Cancel only call AcceptAction and CancelAction.
 */
namespace PEEstimatingEditing.ProfitDefinitionDialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using PECore;
    using PEModel;

    public class ProfitDefinitionViewModel : ViewModelBase
    {
        /// <summary>Ресурсите в реда на ProfitBase; имената им следват имената на свойствата.</summary>
        private static readonly string[] ResourceKeys = { "Work", "Material", "Mechanization",
            "CustomResource01", "CustomResource02", "CustomResource03", "CustomResource04", "CustomResource05", "Other" };

        private readonly string[] _resourceNames;

        /// <summary>Моделите на трите вида печалба, по реда на ProfitType.</summary>
        private readonly ProfitBase[] _profits = { new ProfitModel(), new AdvancedProfitModel(), new FullProfitModel() };

        public KeyValuePair<ProfitType, string>[] Kinds { get; } = Enum.GetValues<ProfitType>()
            .Select(kind => new KeyValuePair<ProfitType, string>(kind, kind.GetDescription())).ToArray();

        private ProfitType _kind;
        public ProfitType Kind
        {
            get => _kind;
            set => SetProperty(ref _kind, value, LoadRates);
        }

        public ProfitBase Profit => _profits[(int)Kind];

        /// <summary>Процентите на избрания вид печалба.</summary>
        public ObservableCollection<ProfitRateValue> Rates { get; } = new ObservableCollection<ProfitRateValue>();

        public HomeCommand AcceptCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }

        public Action AcceptAction { get; set; }
        public Action CancelAction { get; set; }

        public ProfitDefinitionViewModel(ProfitBase profit, CustomResourcesModel customResources)
        {
            customResources = customResources ?? CustomResourceFactory.Create();
            _resourceNames = new[] { "Труд", "Материали", "Механизация", customResources.CustomType01, customResources.CustomType02,
                customResources.CustomType03, customResources.CustomType04, customResources.CustomType05, "Други" };

            int kind = Array.FindIndex(_profits, model => profit != null && model.GetType() == profit.GetType());
            if (kind >= 0)
                _profits[kind] = (ProfitBase)profit.Clone();
            _kind = (ProfitType)Math.Max(kind, 0);
            LoadRates();

            AcceptCommand = new HomeCommand(() => AcceptAction?.Invoke());
            CancelCommand = new HomeCommand(() => CancelAction?.Invoke());
        }

        private void LoadRates()
        {
            Rates.Clear();
            if (Kind == ProfitType.Standard)
            {
                Rates.Add(new ProfitRateValue("Печалба", Profit, nameof(ProfitModel.Profit)));
                return;
            }

            // Разширената дефиниция има по един процент за ресурс, пълната - за преките и за
            // допълнителните разходи.
            string[] parts = Kind == ProfitType.Advanced ? new[] { string.Empty } : new[] { "Direct", "Additional" };
            foreach (string part in parts)
                for (int i = 0; i < ResourceKeys.Length; i++)
                    if (!string.IsNullOrEmpty(_resourceNames[i]))
                        Rates.Add(new ProfitRateValue(
                            _resourceNames[i] + (part == "Direct" ? " - преки" : part == "Additional" ? " - допълнителни" : string.Empty),
                            Profit, part + ResourceKeys[i] + "Profit"));
        }
    }

    /// <summary>Един процент на печалбата, свързан със свойството на модела си.</summary>
    public class ProfitRateValue : ViewModelBase
    {
        private readonly ProfitBase _profit;
        private readonly PropertyInfo _property;

        public string Name { get; private set; }

        public double Percent
        {
            get => (double)_property.GetValue(_profit) * 100;
            set
            {
                _property.SetValue(_profit, value / 100);
                OnPropertyChanged();
            }
        }

        public ProfitRateValue(string name, ProfitBase profit, string property)
        {
            Name = name;
            _profit = profit;
            _property = profit.GetType().GetProperty(property);
        }
    }
}
