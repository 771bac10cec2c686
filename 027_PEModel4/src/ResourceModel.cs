/*
 * Serializable line of an analysis, holding a resource's code, name, unit of measure, quantity,
 * coefficient K and unit price, tagged with one of four resource types. The numeric setters accept
 * only non-negative values through SetPropertyIf, round them, and announce a change of the
 * computed Price, which ResourceCalculator derives from quantity, K and unit price. Two
 * comparisons exist: IsBaseOfResourceEquals matches the item's identity and unit price, while
 * Equals matches identity plus quantity and K.
 */
using PECore;
using system = System;

#pragma warning disable 1591

namespace PEModel4
{
    [system.Serializable]
    public class ResourceModel : ModelBase
    {
        #region members
        /// <summary>
        /// String fields start empty rather than null, so comparisons and displays of a new
        /// resource see "".
        /// </summary>
        private string code = string.Empty;
        private string resourceName = string.Empty;
        private string resourceDimension = string.Empty;
        private double quantity;
        private double k;
        private double unitPrice;
        private ResourceType resourceType;
        #endregion

        //------------------------------------------------------

        #region properties
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }

        public string ResourceName
        {
            get { return resourceName; }
            set { SetProperty(ref resourceName, value); }
        }

        public string ResourceDimension
        {
            get { return resourceDimension; }
            set { SetProperty(ref resourceDimension, value); }
        }

        public double Quantity
        {
            get { return quantity; }
            set
            {
                // Quantity keeps four decimal places via RoundTo4Digits, while the condition
                // checks the raw value. RaiseResults then re-announces Price, which depends on
                // this value.
                SetPropertyIf(value >= 0, ref quantity, PECore.MathHelper.RoundTo4Digits(value), RaiseResults);
            }
        }

        public double K
        {
            get { return k; }
            set
            {
                // K and UnitPrice use MathHelper.Round instead, again applied before storing and
                // followed by the Price notice.
                SetPropertyIf(value >= 0, ref k, PECore.MathHelper.Round(value), RaiseResults);
            }
        }

        public double UnitPrice
        {
            get { return unitPrice; }
            set
            {
                SetPropertyIf(value >= 0, ref unitPrice, PECore.MathHelper.Round(value), RaiseResults);
            }
        }

        public ResourceType ResourceType
        {
            get { return resourceType; }
            // Changing the type raises no Price notice, since Price does not depend on it,
            // although AnalysisModel filters resources by it.
            set { SetProperty(ref resourceType, value); }
        }

        public string ResourceTypeDescription
        {
            get
            {
                switch (ResourceType)
                {
                    case ResourceType.Work:
                        return "I. Труд";

                    case ResourceType.Material:
                        return "II. Материали";

                    case ResourceType.Mechanization:
                        return "III. Механизация";

                    case ResourceType.Other:
                        return "IV. Други";

                    default: throw new system.NotImplementedException("Не описан тип ресурс.");

                }
            }
        }



        /// <summary>
        /// Computed on each read and excluded from XML serialization, so only its inputs are
        /// stored.
        /// </summary>
        [system.Xml.Serialization.XmlIgnore]
        public double Price
        {
            get { return ResourceCalculator.CalculateResource(this.Quantity, this.K, this.UnitPrice); }
        }
        #endregion

        //----------------------------------------------
        #region methods
        public ResourceModel()
        {
        }

        /// <summary>
        /// Fills placeholder values for the given type through the setters, so they are rounded and
        /// announce Price. A value outside the four cases leaves the field defaults, and the type
        /// is assigned after the switch in every case.
        /// </summary>
        public ResourceModel(ResourceType Type)
        {
            switch (Type)
            {
                case ResourceType.Work:
                    Code = "Код 01";
                    ResourceName = "Примерен работник";
                    ResourceDimension = "ч.ч.";
                    Quantity = 0.01;
                    K = 1;
                    UnitPrice = 3.2;
                    break;

                case ResourceType.Material:
                    Code = "Код 01";
                    ResourceName = "Име на материала";
                    ResourceDimension = "м-ка";
                    Quantity = 0.1;
                    K = 1;
                    UnitPrice = 0;
                    break;

                case ResourceType.Mechanization:
                    Code = "Код 01";
                    ResourceName = "Име на механизацията";
                    ResourceDimension = "мсм";
                    Quantity = 0.0001;
                    K = 1;
                    UnitPrice = 0;
                    break;

                case ResourceType.Other:
                    Code = "Код 01";
                    ResourceName = "Описание";
                    ResourceDimension = "м-ка";
                    Quantity = 0;
                    K = 1;
                    UnitPrice = 0;
                    break;
            }

            ResourceType = Type;
        }

        public bool IsBaseOfResourceEquals(ResourceModel secondResource)
        {
            if (secondResource == null)
            {
                return false;
            }

            // Ignores Quantity and K, so two lines using the same item in different amounts
            // compare true; unit prices must be exactly equal as doubles.
            return this.ResourceType == secondResource.ResourceType &&
                   this.Code == secondResource.Code &&
                   this.ResourceName == secondResource.ResourceName &&
                   this.ResourceDimension == secondResource.ResourceDimension &&
                   this.UnitPrice == secondResource.UnitPrice;
        }

        private void RaiseResults()
        {
            // Only Price is re-announced from here; no totals of an owning analysis are notified.
            OnPropertyChanged("Price");
        }

        public override object Clone()
        {
            // Values are copied through the public setters, so the new instance passes through the
            // same conditions and rounding as any assignment.
            return new ResourceModel()
            {
                Code = this.code,
                ResourceName = this.resourceName,
                ResourceDimension = this.ResourceDimension,
                Quantity = this.quantity,
                K = this.k,
                UnitPrice = this.unitPrice,
                ResourceType = this.resourceType
            };
        }

        public ResourceModel CloneThis()
        {
            return this.Clone() as ResourceModel;
        }

        /// <summary>
        /// Compares Code, name, dimension, Quantity and K, but not UnitPrice or ResourceType. So
        /// two lines that differ only in price or type are Equal; IsBaseOfResourceEquals is the
        /// check that includes unit price.
        /// </summary>
        public override bool Equals(object model)
        {
            if (model == null)
            {
                return false;
            }

            // Any argument that is not a ResourceModel, including other model types, is unequal.
            if (!(model is ResourceModel))
            {
                return false;
            }

            ResourceModel resource = (ResourceModel)model;
            return this.Code == resource.code &&
                   this.ResourceName == resource.ResourceName &&
                   this.ResourceDimension == resource.ResourceDimension &&
                   this.Quantity == resource.Quantity &&
                   this.K == resource.K;
        }
        #endregion
    }
}
