/*
 * Creates resources for a version 4 analysis. An instance wraps one estimate; the static
 * CreateOtherResource gives an "other" resource with the placeholder code "-", quantity 1, K 1
 * and unit price 1, which ResourceCollectionHelper puts in place of null entries.
 */
using PECore;

namespace PEModel4
{
    /// <summary>
    /// Factory клас създаващ обекти от тип ResourceModel.
    /// </summary>
    public class ResourceFactory
    {
        private EstimatingModel _estimatingModel;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="estimatingModel">Инстанция към EstimatingModel.</param>
        public ResourceFactory(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.Other
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateOtherResource()
        {
            return new ResourceModel(ResourceType.Other)
            {
                Code = "-",
                ResourceName = "ВИД РЕСУРС",
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }
    }
}
