/*
 * Defines the shared shape of a release note. A version is split into major, cycle and release
 * numbers, and it owns an ordered list of typed entries. The constructor fills that list by
 * calling the subclass overrides in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace PEVersionService
{
    /// <summary>
    /// The kind of each entry: a new feature, a bug fix or an added test.
    /// </summary>
    public enum FeatureType
    {
        Feature,
        Bug,
        Test
    }

    public abstract class VersionBase
    {
        /// <summary>
        /// Created in the constructor before any override runs, so the Add methods always find it
        /// set.
        /// </summary>
        private List<FeatureModel> _features;

        public List<FeatureModel> Features
        {
            get { return _features; }
        }

        public int Version { get; set; }
        public int Cycle { get; set; }
        public int Release { get; set; }

        public int FullVersion
        {
            // Packs the three numbers into decimal digits: 7, 5, 0 gives 7000 + 500 + 0 = 7500.
            // The digits stay distinct only while Cycle is below 10 and Release below 100.
            get { return (1000 * Version) + (100 * Cycle) + (Release); } 
        }

        /// <summary>
        /// Calls the abstract overrides from the base constructor, so they run before any subclass
        /// constructor body. The subclasses here keep no fields of their own. The call order fixes
        /// the list order: features, then tests, then bugs.
        /// </summary>
        public VersionBase()
        {
            _features = new List<FeatureModel>();
            SetVersionInformation();
            AddingFeatures();
            AddingTests();
            FixingBugs();
        }


        /// <summary>
        /// Appends one Feature entry. Nothing checks for empty or repeated text.
        /// </summary>
        public void AddFеаture(string description)
        {
            Features.Add(new FeatureModel() { Type = FeatureType.Feature, Description = description });
        }

        /// <summary>
        /// Appends one Bug entry. The type comes only from which Add method is called, not from the
        /// text.
        /// </summary>
        public void AddBug(string description)
        {
            Features.Add(new FeatureModel() { Type = FeatureType.Bug, Description = description });
        }

        /// <summary>
        /// Appends one Test entry at the end of the same shared list.
        /// </summary>
        public void AddTest(string description)
        {
            Features.Add(new FeatureModel() { Type = FeatureType.Test, Description = description });
        }

        public abstract void SetVersionInformation();
        public abstract void AddingFeatures();
        public abstract void FixingBugs();
        public abstract void AddingTests();
    }
}
