/*
 * Base for a version service. A subclass supplies the whole release list through InitVersions, and
 * the constructor stores it once in Versions. Every query then goes through LatestVersion, which
 * picks the entry with the greatest FullVersion, so the order of the list does not decide which
 * release is newest. The three number getters read Version, Cycle and Release from that entry. The
 * three text getters filter its Features by FeatureType and join the descriptions as dash-prefixed
 * lines, or return a bracketed placeholder line when a type has no entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace PEVersionService
{
    /// <summary>
    /// Базов клас за услугите за версии
    /// </summary>
    public abstract class VersionServiceBase
    {
        /// <summary>
        /// Set once by the constructor, through the private setter of Versions.
        /// </summary>
        private List<VersionBase> _versions;

        /// <summary>
        /// Инициализиране на списъка с версии 
        /// </summary>
        public abstract List<VersionBase> InitVersions();

        /// <summary>
        /// Съхранява всички версии
        /// </summary>
        public List<VersionBase> Versions
        {
            get { return _versions; }
            private set { _versions = value; }
        }

        /// <summary>
        /// Последна върсия
        /// </summary>
        public VersionBase LatestVersion
        {
            get
            {
                // Recomputed on every access: the list is scanned once for the greatest
                // FullVersion and again to find the entry that owns it.
                var latestFullVersion = Versions.Max(r => r.FullVersion);

                // If two entries share the greatest FullVersion, FirstOrDefault returns the one
                // added earlier to the list from InitVersions, because Where keeps list order.
                return Versions.Where(v => v.FullVersion == latestFullVersion).FirstOrDefault();
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public VersionServiceBase()
        {
            // InitVersions is abstract, so the subclass override runs here before any subclass
            // constructor body; the override must not rely on fields that a subclass constructor
            // sets.
            Versions = InitVersions();
        }

        /// <summary>
        /// Версия на последната версия
        /// </summary>
        public int GetLatestVersion()
        {
            return LatestVersion.Version;
        }

        /// <summary>
        /// Цикъл на последната версия
        /// </summary>
        public int GetLatestCycle()
        {
            return LatestVersion.Cycle;
        }

        /// <summary>
        /// Издание на последната версия
        /// </summary>
        public int GetLatestSubVersion()
        {
            // Returns Release, the third number of the newest version.
            return LatestVersion.Release;
        }

        /// <summary>
        /// Добавени функции на най-новата версия
        /// </summary>
        public string GetNewFeaturesInLatestVersion()
        {
            string features = string.Empty;

            var featuresInLatest = LatestVersion
                .Features
                .Where(b => b.Type == FeatureType.Feature);

            foreach (var feature in featuresInLatest)
            {
                // Each matched entry adds a space, a dash, a space, its description and a newline,
                // so two features A and B give " - A" and " - B" on separate lines.
                features += string.Format(" - {0}\n", feature.Description);
            }

            // The text is empty only when nothing matched, since even an empty description adds
            // the dash prefix; so the placeholder always means no entries of this type.
            if (!string.IsNullOrEmpty(features))
                return features;

            // The placeholder also ends in a newline, so callers get the same line shape either
            // way.
            return "[няма добавени функции]\n";
        }

        /// <summary>
        /// Поправени бъгове на най-новата версия
        /// </summary>
        public string GetFixedBugsInLatestVersion()
        {
            string fixedBugs = string.Empty;

            // Same steps as GetNewFeaturesInLatestVersion, filtered to FeatureType.Bug, with its
            // own placeholder line.
            var fixedBugsInLatest = LatestVersion
                .Features
                .Where(b => b.Type == FeatureType.Bug);

            foreach (var fixedBug in fixedBugsInLatest)
            {
                fixedBugs += string.Format(" - {0}\n", fixedBug.Description);
            }

            if (!string.IsNullOrEmpty(fixedBugs))
                return fixedBugs;

            return "[няма изчистени бъгове]\n";
        }

        /// <summary>
        /// Добавени тестове на най-новата версия
        /// </summary>
        public string GetNewTestsInLatestVersion()
        {
            string newTests = string.Empty;

            // Same steps again, filtered to FeatureType.Test.
            var newTestsInLatest = LatestVersion
                .Features
                .Where(b => b.Type == FeatureType.Test);

            foreach (var newTest in newTestsInLatest)
            {
                newTests += string.Format(" - {0}\n", newTest.Description);
            }

            if (!string.IsNullOrEmpty(newTests))
                return newTests;

            return "[няма добавени тестове]\n";
        }
    }
}
