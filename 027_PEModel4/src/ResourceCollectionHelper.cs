/*
 * Extension methods that find and replace null entries in a resource collection; AnalysisModel
 * calls them from its Resources getter. A null collection counts as having no null entries and is
 * left untouched.
 */
using System.Collections.ObjectModel;
#pragma warning disable 1591

namespace PEModel4
{
    public static class ResourceCollectionHelper
    {
        #region static methods



        public static bool ContainsNullableResources(this ObservableCollection<ResourceModel> resources)
        {
            if (resources == null) return false;
            foreach (ResourceModel curResource in resources)
            {
                if (curResource == null)
                {
                    return true;
                }
            }

            return false;
        }

        public static void FillNullableResources(this ObservableCollection<ResourceModel> resources)
        {
            if (resources == null) return;
            for (int i = 0; i < resources.Count; i++)
            {
                if (resources[i] == null)
                {
                    // Replacing by index keeps every other item in its position. Each null becomes
                    // a new resource from ResourceFactory.CreateOtherResource.
                    resources[i] = ResourceFactory.CreateOtherResource();
                }
            }
        }
        #endregion

    }
}
