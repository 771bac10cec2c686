/*
 * A named group of UserDimensionModel entries. The constructor starts the list empty, and Clone
 * copies the name and clones every entry, so the copy shares no entry objects with the original.
 */
using PECore;
using System;
using System.Collections.ObjectModel;

namespace PESettings
{
    [Serializable]
    public class UserGroupDimensionModel : ModelBase
    {
        private string groupName;
        public string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                SetProperty(ref groupName, value, nameof(GroupName));
            }

        }

        private ObservableCollection<UserDimensionModel> userDimensions;
        public ObservableCollection<UserDimensionModel> UserDimensions
        {
            get
            {
                return userDimensions;
            }
            set
            {
                SetProperty(ref userDimensions, value, nameof(UserDimensions));
            }

        }
        public UserGroupDimensionModel()
        {
            // Set on the field so the group is ready for Add calls, as DimensionSettingsHelper
            // makes, straight after construction.
            userDimensions = new ObservableCollection<UserDimensionModel>();
        }

        public override object Clone()
        {
            var userGroupDimesionModel = new UserGroupDimensionModel();
            userGroupDimesionModel.GroupName = this.GroupName;

            // An empty source list leaves the copy with its constructor-made empty list.
            if (this.UserDimensions.Count > 0)
            {
                foreach (var item in this.UserDimensions)
                {
                    userGroupDimesionModel.UserDimensions.Add((UserDimensionModel)item.Clone());
                }
            }

            return userGroupDimesionModel;
        }
    }
}
