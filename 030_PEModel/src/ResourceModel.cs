/*
 * Describes one resource line of an analysis: what it is, its unit, its quantity, a factor K and a
 * unit price, with its cost computed on read. Setters round values and accept only non-negative
 * numbers, then notify the dependent Price and QuantityMinutes. Quantity can also be edited in
 * minutes, converted by a helper based on the resource's type and dimension. ResourceReportModel
 * extends it with a use count for reports.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PECore;
using PECore.Helpers;

namespace PEModel
{
    [Serializable]
    public class ResourceModel : ModelBase
    {
        #region BackingFields
        /// <summary>
        /// Text fields start empty and numbers start at zero, so an instance created with the
        /// parameterless constructor never has null strings.
        /// </summary>
        private string code = string.Empty;
        private string resourceName = string.Empty;
        private string resourceDimension = string.Empty;
        private double quantity = 0;
        private double k = 0;
        private double unitPrice = 0;
        private ResourceType resourceType;
        #endregion BackingFields

        #region Properties
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value, nameof(Code)); }
        }
        public string ResourceName
        {
            get { return resourceName; }
            set { SetProperty(ref resourceName, value, nameof(ResourceName)); }
        }
        public string ResourceDimension 
        {
            get { return resourceDimension; }
            set
            {
                // Changing the unit re-raises QuantityMinutes, because the minutes conversion
                // depends on the dimension.
                SetProperty(ref resourceDimension, value,
                    () => { OnPropertyChanged(nameof(QuantityMinutes)); }, nameof(ResourceDimension));
            }
        }
        public double Quantity
        {
            get { return quantity; }
            set
            {
                // The value >= 0 test gates the update, so for example -1 does not pass; accepted
                // values are rounded to four digits before being stored. A change also refreshes
                // the minutes view and Price.
                SetPropertyIf(value >= 0, ref quantity, MathHelper.RoundTo4Digits(value), nameof(Quantity),
                    () => 
                    { 
                        this.OnPropertyChanged(nameof(QuantityMinutes));
                        RaiseResults(); 
                    });
            }
        }
        public double K
        {
            get { return k; }
            // K and UnitPrice use the general rounding and the same non-negative test, and a
            // change to either re-raises Price.
            set { SetPropertyIf(value >= 0, ref k, MathHelper.Round(value), nameof(K), RaiseResults); }
        }
        public double UnitPrice
        {
            get { return unitPrice; }
            set { SetPropertyIf(value >= 0, ref unitPrice, MathHelper.Round(value), nameof(UnitPrice), RaiseResults); }
        }

        public ResourceType ResourceType
        {
            get { return resourceType; }
            set { SetProperty(ref resourceType, value, nameof(ResourceType)); }
        }
        public string ResourceTypeDescription
        {
            get
            {
                // The four base kinds have their own labels; the five custom kinds follow them as
                // V to IX with the kind's description, for example "V. Тип 01".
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
                    default:
                        return RomanConverterHelper.ConvertToRomanType((int)ResourceType + 1) + ". " + ResourceType.GetDescription();
                }
            }
        }
        /// <summary>
        /// Price is derived, so it is left out of XML serialization and is recomputed from
        /// Quantity, K and UnitPrice on every read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double Price
        {
            get { return ResourceCalculator.CalculateResource(Quantity, K, UnitPrice); }
        }
        public double QuantityMinutes
        {
            // Reads the quantity as minutes through the helper, using the current type, dimension
            // and raw quantity.
            get { return ResourceQuantityToMinutesHelper.ConvetToMinutes(resourceType, resourceDimension, quantity); }
            set
            {
                // Converts the entered minutes back into a quantity from type, dimension and the
                // current quantity, and stores it in the same quantity field, then notifies
                // Quantity so both views stay in step.
                SetProperty(ref quantity, 
                    ResourceQuantityToMinutesHelper.ConvertFromMinutes(resourceType,resourceDimension,quantity,value),
                    () => { this.OnPropertyChanged(nameof(Quantity)); RaiseResults(); }, nameof(QuantityMinutes));
            }
        }
        #endregion Properties

        #region Constructor
        public ResourceModel()
        { }

        /// <summary>
        /// Fills sample values for a new line of the given kind. ResourceType is assigned after the
        /// switch, so custom kinds, which fall to the default branch, keep empty text and zero
        /// numbers.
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
                    UnitPrice = 3.20;
                    break;
                case ResourceType.Material:
                    Code = "Код 01";
                    ResourceName = "Име на материала";
                    ResourceDimension = "м-ка";
                    Quantity = 0.10;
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
                default:
                    break;
            }

            ResourceType = Type;
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Matches two lines that describe the same resource at the same unit price, ignoring
        /// Quantity and K; null never matches.
        /// </summary>
        public bool IsBaseOfResourceEquals(ResourceModel secondResource)
        {
            if (secondResource == null)
            {
                return false;
            }

            return
                ResourceType == secondResource.ResourceType &&
                Code == secondResource.Code &&
                ResourceName == secondResource.ResourceName &&
                ResourceDimension == secondResource.ResourceDimension &&
                UnitPrice == secondResource.UnitPrice;
        }
        /// <summary>
        /// Price depends on Quantity, K and UnitPrice, so each of their setters calls this.
        /// </summary>
        private void RaiseResults()
        {
            OnPropertyChanged(nameof(Price));
        }
        public override object Clone()
        {
            // Values are copied from the backing fields but assigned through the setters, so
            // rounding and the non-negative test apply again to the copy.
            return new ResourceModel()
            {
                Code = this.code, 
                ResourceName = this.resourceName,
                ResourceDimension = this.resourceDimension,
                Quantity = this.quantity,
                K = this.k,
                UnitPrice = this.unitPrice,
                ResourceType = this.resourceType
            };
        }
        public ResourceModel CloneThis()
        {
            return (ResourceModel)Clone();
        }
        public override bool Equals(object model)
        {
            if (model == null)
            {
                return false;
            }

            if (!(model is ResourceModel))
            {
                return false;
            }

            var other = (ResourceModel)model;

            // Equality compares code, name, dimension, quantity and K; UnitPrice and ResourceType
            // are not part of it.
            return Code == other.code &&
                ResourceName == other.ResourceName && 
                ResourceDimension == other.ResourceDimension &&
                Quantity == other.Quantity && 
                K == other.K;
        }
        #endregion Methods
    }

    /// <summary>
    /// Клас за репортите. Включва допълнително свойство NumberOfUses-брой употреби
    /// </summary>
    public class ResourceReportModel : ResourceModel
    {
        #region BackingFields
        /// <summary>
        /// Number of times this resource occurs in the data the report was built from.
        /// </summary>
        private int numberOfUses;
        #endregion BackingFields

        #region Properties
        public int NumberOfUses
        {
            get { return this.numberOfUses; }
            set { SetProperty(ref numberOfUses, value, nameof(NumberOfUses)); }
        }
        #endregion Properties

        #region Constructor
        public ResourceReportModel()
        {
            this.numberOfUses = 0;
        }

        /// <summary>
        /// Copies identifying text, unit price, K and type from another report row; Quantity stays
        /// 0 and NumberOfUses starts at 0.
        /// </summary>
        public ResourceReportModel(ResourceReportModel resourceBase)
        {
            this.Code = resourceBase.Code;
            this.ResourceName = resourceBase.ResourceName;
            this.ResourceDimension = resourceBase.ResourceDimension;
            this.UnitPrice = resourceBase.UnitPrice;
            this.K = resourceBase.K;
            this.ResourceType = resourceBase.ResourceType;
        }

        /// <summary>
        /// Builds a report row from separate values. No quantity is passed, so Quantity stays 0,
        /// and UnitPrice and K still go through their rounding setters.
        /// </summary>
        public ResourceReportModel(string code, string name, string dimension, double unitPrice, double k, ResourceType type)
        {
            this.Code = code;
            this.ResourceName = name;
            this.ResourceDimension = dimension;
            this.UnitPrice = unitPrice;
            this.K = k;
            this.ResourceType = type;
        }

        /// <summary>
        /// Turns an ordinary resource into a report row with a use count of 0, copying all of its
        /// fields, including Quantity.
        /// </summary>
        public ResourceReportModel(ResourceModel resource)
        {
            this.numberOfUses = 0;
            this.Code = resource.Code;
            this.ResourceName = resource.ResourceName;
            this.ResourceDimension = resource.ResourceDimension;
            this.Quantity = resource.Quantity;
            this.K = resource.K;
            this.UnitPrice = resource.UnitPrice;
            this.ResourceType = resource.ResourceType;
        }
        #endregion Constructor
    }
}
