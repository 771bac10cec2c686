/*
 * Computes the unit price of a work item from its list of resources. Each share (labour,
 * materials, machinery, other) is the rounded sum of the Price of the resources of that type.
 * Price adds the four shares, and TimeForExecution sums the quantities of the labour resources.
 * All totals are computed on every read, not stored.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEDataBaseModel
{
    public class AnalisysModel : ModelBase
    {

        private ObservableCollection<ResourceModel> resources;
        /// <summary>
        /// Only replacing the whole collection raises the result properties. Adding, removing or
        /// editing resources in place raises nothing from this class.
        /// </summary>
        public ObservableCollection<ResourceModel> Resources
        {
            get { return resources; }
            set
            {
                SetProperty(ref resources, value);
                RaiseResults();
            }
        }

        public double Price { get { return WorkPrice + MaterialPrice + MechanizationPrice + OtherPrice; } }
        public double WorkPrice { get { return getPart(ResourceType.Work); } }
        public double MaterialPrice { get { return getPart(ResourceType.Material); } }
        public double MechanizationPrice { get { return getPart(ResourceType.Mechanization); } }
        public double OtherPrice { get { return getPart(ResourceType.Other); } }
        public double TimeForExecution { get { return getExecutionTime(); } }

        public AnalisysModel()
        {
            resources = new ObservableCollection<ResourceModel>();
        }

        private void RaiseResults()
        {
            OnPropertysChanged(nameof(Price),
                    nameof(WorkPrice), nameof(MaterialPrice), nameof(MechanizationPrice), nameof(OtherPrice),
                    nameof(TimeForExecution));
        }

        /// <summary>
        /// Example: labour resources priced 20 and 6 plus one material at 5 give WorkPrice 26 and
        /// MaterialPrice 5 before MathHelper.Round is applied. An empty or null list gives 0.
        /// </summary>
        private double getPart(ResourceType PartType)
        {
            if (resources == null || resources.Count == 0)
                return 0;
            return MathHelper.Round(resources.Where(x => x.Type == PartType).Select(x => x.Price).Sum());
        }

        private double getExecutionTime()
        {
            if (resources == null || resources.Count == 0)
                return 0;
            return MathHelper.Round(resources.Where(x => x.Type == ResourceType.Work).Select(x => x.Quantity).Sum());
        }

        /// <summary>
        /// Each resource is cloned into a new collection, so the copy owns independent resources.
        /// </summary>
        public override object Clone()
        {
            var analisys = new AnalisysModel();
            foreach (var res in Resources)
            {
                analisys.Resources.Add((ResourceModel)res.Clone());                
            }
            return analisys;
        }
    }
}
