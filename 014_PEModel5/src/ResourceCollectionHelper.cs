/*
 * Extension methods that detect and replace null entries in a resource collection; a null
 * collection counts as having none and is left untouched.
 */
using System.Collections.ObjectModel;

namespace PEModel5
{
	public static class ResourceCollectionHelper
	{
		public static bool ContainsNullableResources(this ObservableCollection<ResourceModel> resources)
		{
			if (resources == null)
			{
				return false;
			}

			foreach (var resource in resources)
			{
				if(resource == null)
				{
					return true;
				}
			}

			return false;
		}

		public static void FillNullableResources(this ObservableCollection<ResourceModel> resources)
		{
			if (resources == null)
			{
				return;
			}

			for (int i = 0; i < resources.Count; i++)
			{
				if (resources[i] == null)
				{
					// Replacing by index keeps the collection's order and count.
					resources[i] = ResourceFactory.CreateOtherResource();
				}
			}
		}
	}
}
