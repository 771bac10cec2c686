/*
 * Holds the list of dimension groups and the index of the default group. Add and Clear both
 * recover from a null Groups, which the public setter allows, by creating a new collection, and
 * Clone returns a deep copy in which every group is cloned rather than shared.
 */
using PECore;
using System;
using System.Collections.ObjectModel;

namespace PESettings
{
    [Serializable]
    public class DimensionSettingsModel : ModelBase
    {
        private ObservableCollection<UserGroupDimensionModel> groups;

        public ObservableCollection<UserGroupDimensionModel> Groups
        {
            get
            {
                return groups;
            }
            set
            {
                SetProperty(ref groups, value, nameof(Groups));
            }
        }

        private int defaultGroupIndex;

        public int DefaultGroupIndex
        {
            get
            {
                return defaultGroupIndex;
            }
            set
            {
                SetProperty(ref defaultGroupIndex, value, nameof(DefaultGroupIndex));
            }
        }

        public DimensionSettingsModel()
        {
            // The field is set directly, so construction raises no change notification.
            groups = new ObservableCollection<UserGroupDimensionModel>();
        }

        public void Add(UserGroupDimensionModel groupDimensionModel)
        {
            if (this.Groups == null)
            {
                // Going through the property setter here also notifies listeners that Groups
                // itself was replaced.
                this.Groups = new ObservableCollection<UserGroupDimensionModel>();
            }

            Groups.Add(groupDimensionModel);
        }

        public void Clear()
        {
            if (this.Groups == null)
            {
                this.Groups = new ObservableCollection<UserGroupDimensionModel>();
            }
            else
            {
                // The existing collection is emptied in place, so views bound to this same
                // collection stay attached.
                this.Groups.Clear();
            }
        }

        public override object Clone()
        {
            var dimensionSettings = new DimensionSettingsModel();
            dimensionSettings.DefaultGroupIndex = this.DefaultGroupIndex;


            if (this.Groups.Count > 0)
            {
                foreach (var item in this.Groups)
                {
                    // Each group is cloned, so editing a group in the copy leaves the original's
                    // groups untouched.
                    dimensionSettings.Groups.Add((UserGroupDimensionModel)item.Clone());
                }
            }


            return dimensionSettings;
        }
    }
}
