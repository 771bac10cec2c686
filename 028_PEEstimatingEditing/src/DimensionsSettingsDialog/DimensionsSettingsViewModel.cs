/*
 * Edits the dimension settings in place through the static Settings.DimensionSettings, so every
 * change applies at once. There is no accept or cancel. Setting DefaultGroupIndex reloads the
 * DimensionService's user labels from the chosen group. Adding a group appends one seeded from
 * every known dimension. Removing deletes the current default group and then picks a neighbour
 * through the same setter, so the service is reloaded then too.
 */
using PECore;
using PEDimesionService;
using PETableService;
using System.Collections.ObjectModel;
using System;
using PESettings;
using System.Collections.Generic;

namespace PEEstimatingEditing.DimensionsSettingsDialog
{
    public class DimensionsSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads and writes the settings object itself, with no copy, so changes made here are seen
        /// by everything else that reads Settings.
        /// </summary>
        private PESettings.DimensionSettingsModel DimensionSettingsModel
        {
            get
            {
                return Settings.DimensionSettings;
            }
            set
            {
                PESettings.Settings.DimensionSettings = value;
            }
        }


        private DimensionService _dimensionService;
        public ObservableCollection<UserGroupDimensionModel> Groups
        {
            // Returns the live collection from the settings, so adding or removing through either
            // property changes the same list.
            get { return Settings.DimensionSettings.Groups; }
            set
            {
                Settings.DimensionSettings.Groups = value;
                this.OnPropertyChanged("Groups");
            }
        }

        public int DefaultGroupIndex
        {
            get
            {
                return PESettings.Settings.DimensionSettings.DefaultGroupIndex;
            }
            set
            {
                // The service is reloaded only when the new index points at a group. For -1 or any
                // out-of-range value it keeps its current definitions.
                PESettings.Settings.DimensionSettings.DefaultGroupIndex = value;
                if(this.DefaultGroup != null)
                {
                    // Clearing before adding means the service ends up with exactly the labels of
                    // the selected group.
                    _dimensionService.ClearAllUserDimensions();
                    foreach (var item in this.DefaultGroup.UserDimensions)
                    {
                        _dimensionService.AddUserDimensionDefinition(item.DimensionKey, item.UserDimension);
                    }
                }
                OnPropertyChanged("DefaultGroupIndex");
                OnPropertyChanged("DefaultGroup");
                // The Remove button's enabled state depends on the index, so it is re-queried
                // after every change.
                RemoveGroupCommand.RaiseCanExecuteChanged();
            }
        }

        public UserGroupDimensionModel DefaultGroup
        {
            get
            {
                // Returns null when the list is empty or the index lies outside 0 to Count - 1.
                // The binding at index -1 relies on this.
                if(Groups.Count > 0 && (DefaultGroupIndex >= 0 && DefaultGroupIndex < Groups.Count))
                {
                    return PESettings.Settings.DimensionSettings.Groups[DefaultGroupIndex];
                }
                return null;
            }
        }
        private Action _closeAction;

        public HomeCommand CloseCommand { get; set; }
        public HomeCommand AddGroupCommand { get; set; }
        public HomeCommand RemoveGroupCommand { get; set; }
        public HomeCommand RestoreSettingsCommand { get; set; }

        public DimensionsSettingsViewModel(Action closeAction, DimensionService dimensionService)
        {
            this._dimensionService = dimensionService;
            _closeAction = closeAction;
            RestoreSettingsCommand = new HomeCommand(RestoreSettingsExectue);
            CloseCommand = new HomeCommand(CloseExecute, CloseCanExecute);
            AddGroupCommand = new HomeCommand(AddGroupExecute);
            RemoveGroupCommand = new HomeCommand(RemoveGroupExecute, RemoveGroupCanExecute);
        }

        private void RestoreSettingsExectue()
        {
            // Delegates to DimensionSettingsHelper. This method itself raises no property changes.
            DimensionSettingsHelper.RestoreDefaultDimensionSettings();
        }
        private void CloseExecute()
        {
            _closeAction.Invoke();
        }

        private bool CloseCanExecute()
        {
            return _closeAction != null;
        }

        /// <summary>
        /// The new group is appended without changing the default index, so the combo box keeps the
        /// current selection.
        /// </summary>
        private void AddGroupExecute()
        {
            UserGroupDimensionModel groupModel = new UserGroupDimensionModel();
            groupModel.GroupName = "Примерна група";
            IEnumerable<string> dims = _dimensionService.GetAllDimensions();
            foreach (var item in dims)
            {
                // Each label starts as the key followed by "?", for example key "L" gets "L?".
                groupModel.UserDimensions.Add(new UserDimensionModel() { DimensionKey = item, UserDimension = item + "?" });
            }
            DimensionSettingsModel.Groups.Add(groupModel);
            this.OnPropertyChanged("Groups");
        }

        private void RemoveGroupExecute()
        {
            // Removes the group at the current default index. RemoveGroupCanExecute keeps this
            // command disabled unless that index is in range.
            var model = DimensionSettingsModel.Groups[DefaultGroupIndex];
            DimensionSettingsModel.Groups.Remove(model);
            this.OnPropertyChanged("Groups");
            // The index is clamped to the shortened list. With 3 groups and index 2, removal
            // leaves 2 groups and min(2, 1) = 1. Removing the only group gives -1.
            DefaultGroupIndex = DimensionSettingsModel.Groups.Count > 0 ? Math.Min(DefaultGroupIndex, DimensionSettingsModel.Groups.Count - 1) : -1;
        }

        private bool RemoveGroupCanExecute()
        {
            // Uses the same range check as DefaultGroup, so Remove is enabled exactly when a
            // default group exists.
            return Groups.Count > 0 && (DefaultGroupIndex >= 0 && DefaultGroupIndex < Groups.Count);
        }
    }
}
