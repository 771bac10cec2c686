/*
 * Creates analysis resources of each type with the placeholder code "-", quantity 1 and factor K
 * 1. An instance wraps one estimate only so that work resources can take its RecommendedHourPrice
 * at the moment of the call. Every other method is static and needs no model.
 */
using PECore;

namespace PEModel5
{
    /// <summary>
    /// Factory клас създаващ обекти от тип ResourceModel.
    /// </summary>
    public class ResourceFactory
    {
        /// <summary>
        /// Read only for RecommendedHourPrice.
        /// </summary>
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
        /// Метод за създаване на ResourceModel със свойство ResourceType = ResourceType.Work
        /// По подразбиране стойността на UnitPrice = RecommendedHourPrice.
        /// </summary>
        public ResourceModel CreateWorkResource()
        {
            // The price is read when this method runs. Because UnitPrice receives a double value,
            // later changes to RecommendedHourPrice do not change resources already made.
            return CreateWorkResource(_estimatingModel.RecommendedHourPrice);
        }

        /// <summary>
        /// Статичен метод за създаване на ResourceModel със свойство ResourceType = ResourceType.Work.
        /// </summary>
        /// <param name="standardWorkRate">Реална стойност на работен ресурс.</param>
        public static ResourceModel CreateWorkResource(double standardWorkRate)
        {
            // Unlike the other types, a work resource takes its unit price from the caller instead
            // of having it fixed at 1.
            return new ResourceModel(ResourceType.Work)
            {
                Code = "-",
                ResourceName = "РАБОТНИК 02",
                ResourceDimension = "Ч.Ч.",
                Quantity = 1,
                K = 1,
                UnitPrice = standardWorkRate
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.Material
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateMaterialResource()
        {
            return new ResourceModel(ResourceType.Material)
            {
                Code = "-",
                ResourceName = "ВИД МАТЕРИАЛ",
                ResourceDimension = "М2",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.Mechanization
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateMechanizationResource()
        {
            return new ResourceModel(ResourceType.Mechanization)
            {
                Code = "-",
                ResourceName = "ВИД МЕХАНИЗАЦИЯ",
                ResourceDimension = "МСМ",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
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

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.CustomType01
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateCustomType01Resource(CustomResourcesModel customResourcesModel)
        {
            // The name is read from customResourcesModel when the resource is created. The same
            // pattern holds for the other four custom types, each with its own label.
            return new ResourceModel(ResourceType.CustomType01)
            {
                Code = "-",
                ResourceName = customResourcesModel.CustomType01,
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.CustomType02
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateCustomType02Resource(CustomResourcesModel customResourcesModel)
        {
            return new ResourceModel(ResourceType.CustomType02)
            {
                Code = "-",
                ResourceName = customResourcesModel.CustomType02,
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.CustomType03
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateCustomType03Resource(CustomResourcesModel customResourcesModel)
        {
            return new ResourceModel(ResourceType.CustomType03)
            {
                Code = "-",
                ResourceName = customResourcesModel.CustomType03,
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.CustomType04
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateCustomType04Resource(CustomResourcesModel customResourcesModel)
        {
            return new ResourceModel(ResourceType.CustomType04)
            {
                Code = "-",
                ResourceName = customResourcesModel.CustomType04,
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }

        /// <summary>
        /// Създаване на обект от тип ResourceModel с ResourceType = ResourceType.CustomType05
        /// и предварително зададени стойности в не празни полета.
        /// </summary>
        public static ResourceModel CreateCustomType05Resource(CustomResourcesModel customResourcesModel)
        {
            return new ResourceModel(ResourceType.CustomType05)
            {
                Code = "-",
                ResourceName = customResourcesModel.CustomType05,
                ResourceDimension = "БР.",
                Quantity = 1,
                K = 1,
                UnitPrice = 1
            };
        }
    }
}
