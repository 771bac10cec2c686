/*
 * The sort orders of the resources tab, in menu order; a null entry marks a separator between
 * groups of orders. Texts compare in the current culture, ignoring case; numbers ascend.
 */
using System;
using System.Collections.ObjectModel;

namespace PEComparersService
{
    public static class ComparersService
    {
        /// <summary>Нов списък с подредбите; null е разделител.</summary>
        public static ObservableCollection<ResourceComparer> GetResourceComparers()
        {
            return new ObservableCollection<ResourceComparer>
            {
                new ResourceComparer("По вид ресурс", (x, y) => x.ResourceType.CompareTo(y.ResourceType)),
                null,
                new ResourceComparer("По код", (x, y) => string.Compare(x.Code, y.Code, StringComparison.CurrentCultureIgnoreCase)),
                new ResourceComparer("По наименование", (x, y) => string.Compare(x.ResourceName, y.ResourceName, StringComparison.CurrentCultureIgnoreCase)),
                new ResourceComparer("По мярка", (x, y) => string.Compare(x.ResourceDimension, y.ResourceDimension, StringComparison.CurrentCultureIgnoreCase)),
                null,
                new ResourceComparer("По количество", (x, y) => x.Quantity.CompareTo(y.Quantity)),
                new ResourceComparer("По единична цена", (x, y) => x.UnitPrice.CompareTo(y.UnitPrice)),
                new ResourceComparer("По стойност", (x, y) => x.Price.CompareTo(y.Price))
            };
        }
    }
}
