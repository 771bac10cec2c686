/*
 * Turns dictionaries of dimension entries into named UserGroupDimensionModel groups and resets the
 * global dimension settings to two built-in groups of Cyrillic letters, uppercase and lowercase.
 */
using PEDimesionService;
using System.Collections.Generic;

namespace PESettings
{
    public static class DimensionSettingsHelper
    {
        public static UserGroupDimensionModel GetUserGroupDimensionModel(string description, Dictionary<string, string> userDimensions)
        {
            var userGroupDimension = new UserGroupDimensionModel();
            userGroupDimension.GroupName = description;

            // Note the swap: each dictionary key becomes UserDimension and each value becomes
            // DimensionKey; entries keep the dictionary's enumeration order.
            foreach (var item in userDimensions)
            {
                var userDimension = new UserDimensionModel()
                {
                    DimensionKey = item.Value,
                    UserDimension = item.Key,
                };

                userGroupDimension.UserDimensions.Add(userDimension);
            }

            return userGroupDimension;
        }
        public static void RestoreDefaultDimensionSettings()
        {

            var dimension1 = DimensionSettingsHelper.GetUserGroupDimensionModel("Кирилица главни букви", DimensionsHelper.GetCirilicUpperCaseDimension());
            var dimension2 = DimensionSettingsHelper.GetUserGroupDimensionModel("Кирлица малки букви", DimensionsHelper.GetCirilicLowerCaseDimension());

            // Cleared first so a repeated restore replaces the groups instead of adding the
            // defaults again.
            Settings.DimensionSettings.Clear();
            Settings.DimensionSettings.Add(dimension1);
            Settings.DimensionSettings.Add(dimension2);

            // Set after both groups are added; 1 is the zero-based position of dimension2.
            Settings.DimensionSettings.DefaultGroupIndex = 1;
        }
    }
}
