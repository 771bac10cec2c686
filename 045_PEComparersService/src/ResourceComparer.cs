/*
 * One sort order for the resources of an analysis, offered by name in the resources tab and handed
 * to List.Sort.
 */
using System;
using System.Collections.Generic;
using PEModel;

namespace PEComparersService
{
    /// <summary>
    /// Подредба на ресурсите в анализ по един признак.
    /// </summary>
    public class ResourceComparer : IComparer<ResourceModel>
    {
        private readonly Comparison<ResourceModel> _comparison;

        public ResourceComparer(string name, Comparison<ResourceModel> comparison)
        {
            Name = name;
            _comparison = comparison;
        }

        /// <summary>Името, с което подредбата се показва в менюто.</summary>
        public string Name { get; private set; }

        public int Compare(ResourceModel x, ResourceModel y)
        {
            return _comparison(x, y);
        }
    }
}
