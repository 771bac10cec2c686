/*
 * Sorts three resources with every order ComparersService offers and checks each result against a
 * hand-written order, looked up by the comparer's Name. The three resources differ in type, code,
 * name, dimension, quantity, unit price and value, so each comparer's own key alone decides the
 * order it produces.
 */
using System.Collections.Generic;
using System.Linq;
using PEComparersService;
using PECore;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.Comparers
{
    public class ResourceComparerTests
    {
        private static ResourceModel Resource(ResourceType type, string code, string name, string dimension, double quantity, double unitPrice)
        {
            return new ResourceModel
            {
                ResourceType = type, Code = code, ResourceName = name, ResourceDimension = dimension,
                Quantity = quantity, K = 1, UnitPrice = unitPrice
            };
        }

        /// <summary>Each offered order sorts an analysis' resources as the resources tab does (List.Sort).</summary>
        [Fact]
        public void EachComparerSortsTheResourcesByItsKey()
        {
            ResourceModel cement = Resource(ResourceType.Material, "1010", "цимент", "т", 1, 4);        // price 4
            ResourceModel worker = Resource(ResourceType.Work, "3030", "Арматурист", "ч.ч.", 3, 2);     // price 6
            ResourceModel digger = Resource(ResourceType.Mechanization, "2020", "багер", "м3", 2, 10);  // price 20

            // Worked for two keys: by quantity 1 < 2 < 3 gives cement, digger, worker; by value 4
            // < 6 < 20 gives cement, worker, digger.
            var expected = new Dictionary<string, ResourceModel[]>
            {
                { "По вид ресурс", new[] { worker, cement, digger } },
                { "По код", new[] { cement, digger, worker } },
                { "По наименование", new[] { worker, digger, cement } },
                { "По мярка", new[] { digger, cement, worker } },
                { "По количество", new[] { cement, digger, worker } },
                { "По единична цена", new[] { worker, cement, digger } },
                { "По стойност", new[] { cement, worker, digger } },
            };

            List<ResourceComparer> comparers = ComparersService.GetResourceComparers().Where(c => c != null).ToList();
            // The names are compared as sorted sequences, so adding, removing or renaming an
            // offered order fails here until this table follows it.
            Assert.Equal(expected.Keys.OrderBy(k => k), comparers.Select(c => c.Name).OrderBy(k => k));

            foreach (ResourceComparer comparer in comparers)
            {
                // A fresh list in the same start order for each comparer, so one sort never feeds
                // the next; the start order digger, worker, cement matches none of the expected
                // orders, so no comparer can pass by leaving the list as it is.
                var resources = new List<ResourceModel> { digger, worker, cement };
                resources.Sort(comparer);
                Assert.True(expected[comparer.Name].SequenceEqual(resources), comparer.Name);
            }
        }
    }
}
