/*
 * Backs the add-on definitions dialog over copies of the estimate's add-ons: add, edit and delete
 * them, with code, name, description, level, the percentage and its range (shown in percents,
 * kept as fractions) and a flat amount. The caller takes Addons after OK. OK and Cancel only call
 * AcceptAction and CancelAction.
 */
namespace PEEstimatingEditing.AddonsDefinitionDialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PECore;
    using PEModel;

    public class AddonsDefinitionViewModel : ViewModelBase
    {
        /// <summary>
        /// Pairs each AddonLavelType value with its GetDescription text, in the order
        /// Enum.GetValues returns them; the list is built once per view model.
        /// </summary>
        public KeyValuePair<AddonLavelType, string>[] Levels { get; } = Enum.GetValues<AddonLavelType>()
            .Select(level => new KeyValuePair<AddonLavelType, string>(level, level.GetDescription())).ToArray();

        public ObservableCollection<AddonModel> Addons { get; private set; }

        private AddonModel _selectedAddon;
        public AddonModel SelectedAddon
        {
            get => _selectedAddon;
            // Changing the selection also raises change notice for the three percent properties,
            // because they read through the selected add-on and a bound view would otherwise keep
            // the previous add-on's numbers.
            set => SetProperty(ref _selectedAddon, value, () => OnPropertysChanged(nameof(Percent), nameof(PercentMinimum), nameof(PercentMaximum)));
        }

        public double Percent
        {
            // Shows the stored fraction times 100, so 0.15 reads as 15; with no selection it reads
            // 0, and a set is ignored.
            get => SelectedAddon == null ? 0 : SelectedAddon.Percentege * 100;
            set { if (SelectedAddon != null) SelectedAddon.Percentege = value / 100; }
        }

        public double PercentMinimum
        {
            get => SelectedAddon == null ? 0 : SelectedAddon.PercentegeMinimum * 100;
            set
            {
                if (SelectedAddon != null) SelectedAddon.PercentegeMinimum = value / 100;
                // Also raises change notice for PercentMaximum, so bindings on the pair re-read
                // it; the two bounds are not checked against each other here.
                OnPropertyChanged(nameof(PercentMaximum));
            }
        }

        public double PercentMaximum
        {
            get => SelectedAddon == null ? 0 : SelectedAddon.PercentegeMaximum * 100;
            set
            {
                if (SelectedAddon != null) SelectedAddon.PercentegeMaximum = value / 100;
                OnPropertyChanged(nameof(PercentMinimum));
            }
        }

        public HomeCommand AddCommand { get; set; }
        public HomeCommand DeleteCommand { get; set; }
        public HomeCommand AcceptCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }

        public Action AcceptAction { get; set; }
        public Action CancelAction { get; set; }

        public AddonsDefinitionViewModel(IEnumerable<AddonModel> addons)
        {
            // Addons holds CloneThis copies, so edits stay off the caller's models until it takes
            // Addons; a null source gives an empty list and no selection.
            Addons = new ObservableCollection<AddonModel>((addons ?? Enumerable.Empty<AddonModel>()).Select(addon => addon.CloneThis()));
            SelectedAddon = Addons.FirstOrDefault();

            AddCommand = new HomeCommand(AddExecute);
            DeleteCommand = new HomeCommand(DeleteExecute);
            AcceptCommand = new HomeCommand(() => AcceptAction?.Invoke());
            CancelCommand = new HomeCommand(() => CancelAction?.Invoke());
        }

        private void AddExecute()
        {
            var addon = new AddonModel { Code = "Нач.", Name = "Ново начисление", AddonLavel = AddonLavelType.N1 };
            Addons.Add(addon);
            SelectedAddon = addon;
        }

        private void DeleteExecute()
        {
            if (SelectedAddon == null)
                return;
            // The item that slides into the removed index is selected, or the new last item:
            // deleting index 2 of 3 selects index 1, and deleting the only item gives Math.Min(0,
            // -1) = -1, so ElementAtOrDefault yields null.
            int index = Addons.IndexOf(SelectedAddon);
            Addons.Remove(SelectedAddon);
            SelectedAddon = Addons.ElementAtOrDefault(Math.Min(index, Addons.Count - 1));
        }
    }
}
