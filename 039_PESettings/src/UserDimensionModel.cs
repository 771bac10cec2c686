/*
 * One entry of a dimension group, held as two strings, DimensionKey and UserDimension;
 * DimensionSettingsHelper fills them from a dictionary's value and key respectively. Clone returns
 * a new entry with both strings.
 */
using PECore;
using System;

namespace PESettings
{
    [Serializable]
    public class UserDimensionModel : ModelBase
    {
        private string dimensionKey;
        public string DimensionKey
        {
            get
            {
                return dimensionKey;
            }
            set
            {
                SetProperty(ref dimensionKey, value, nameof(DimensionKey));
            }
        }

        private string userDimension;
        public string UserDimension
        {
            get
            {
                return userDimension;
            }
            set
            {
                SetProperty(ref userDimension, value, nameof(UserDimension));
            }

        }
        public override object Clone()
        {
            return new UserDimensionModel()
            {
                DimensionKey = this.DimensionKey,
                UserDimension = this.UserDimension
            };
        }
    }
}
