/*
 * Holds one dependency link of a scheduled activity: the predecessor's Guid, the link type, a lag
 * and an IsOrganizational flag, each stored through the base SetProperty. Clone builds a new
 * instance field by field and ContentEquals compares the same four values, so both must be kept in
 * step when a field is added.
 */
using PECore;
using System;

namespace PEModel
{
    [Serializable]
    public class ScheduleLinkModel : ModelBase
    {
        protected override bool InvalidatesCalculations
        {
            get { return false; }
        }

        private string predecessorGuid;
        public string PredecessorGuid
        {
            get { return predecessorGuid; }
            set { SetProperty(ref predecessorGuid, value, nameof(PredecessorGuid)); }
        }

        private ScheduleLinkType linkType;
        public ScheduleLinkType LinkType
        {
            get { return linkType; }
            set { SetProperty(ref linkType, value, nameof(LinkType)); }
        }

        private double lag;
        public double Lag
        {
            get { return lag; }
            set { SetProperty(ref lag, value, nameof(Lag)); }
        }

        private bool isOrganizational;
        public bool IsOrganizational
        {
            get { return isOrganizational; }
            set { SetProperty(ref isOrganizational, value, nameof(IsOrganizational)); }
        }

        /// <summary>
        /// XmlSerializer calls a ShouldSerialize method by convention; returning false leaves the
        /// element out, so IsOrganizational is written only when true and an absent element reads
        /// back as false.
        /// </summary>
        public bool ShouldSerializeIsOrganizational()
        {
            return isOrganizational;
        }
        public override object Clone()
        {
            return new ScheduleLinkModel
            {
                PredecessorGuid = this.PredecessorGuid,
                LinkType = this.LinkType,
                Lag = this.Lag,
                IsOrganizational = this.IsOrganizational
            };
        }
        public ScheduleLinkModel CloneThis()
        { return (ScheduleLinkModel)Clone(); }

        /// <summary>
        /// Null gives false; Lag is compared with exact double equality.
        /// </summary>
        public bool ContentEquals(ScheduleLinkModel model)
        {
            if (model == null)
            {
                return false;
            }
            return this.PredecessorGuid == model.PredecessorGuid
                && this.LinkType == model.LinkType
                && this.Lag == model.Lag
                && this.IsOrganizational == model.IsOrganizational;
        }
    }
}
