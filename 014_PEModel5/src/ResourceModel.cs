/*
 * Describes one resource line of an analysis: what it is, its unit, its quantity, a factor K and a
 * unit price, with its cost computed on read. Setters round values and accept only non-negative
 * numbers, then notify the dependent Price.
 */
using System;
using PECore;

namespace PEModel5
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
            set { SetProperty(ref resourceDimension, value, nameof(ResourceDimension)); }
        }
        public double Quantity
        {
            get { return quantity; }
            set
            {
                // The value >= 0 test gates the update, so for example -1 does not pass; accepted
                // values are rounded to four digits before being stored, and a change re-raises
                // Price.
                SetPropertyIf(value >= 0, ref quantity, MathHelper.RoundTo4Digits(value), nameof(Quantity), RaiseResults);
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
        /// <summary>
        /// Price is derived, so it is left out of XML serialization and is recomputed from
        /// Quantity, K and UnitPrice on every read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double Price
        {
            get { return ResourceCalculator.CalculateResource(Quantity, K, UnitPrice); }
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
        #endregion Methods
    }
}
