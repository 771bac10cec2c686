/*
 * Lists every release of the program for VersionServiceBase. InitVersions creates one instance of
 * each release class and returns them in a new list, which the base constructor stores. Adding a
 * release means writing its class and adding one line here; a class left out of this list is never
 * seen by the service.
 */
using System.Collections.Generic;

namespace PEVersionService
{
    /// <summary>
    /// Услугата за версиите на PE
    /// </summary>
    public class ProjectEstimatorVersionService : VersionServiceBase
    {
        /// <summary>
        /// Инициализира версиите
        /// </summary>
        public override List<VersionBase> InitVersions()
        {
            // A new list on every call, so each service instance holds its own release objects.
            List<VersionBase> versions = new List<VersionBase>();

            ////////////////////////// Major Version 4 //////////////////////////
            versions.Add(new Version4001());
            versions.Add(new Version4002());
            versions.Add(new Version4101());
            versions.Add(new Version4201());
            versions.Add(new Version4301());
            versions.Add(new Version4401());
            versions.Add(new Version4501());
            versions.Add(new Version4502());
            versions.Add(new Version4601());

            ////////////////////////// Major Version 5 //////////////////////////
            versions.Add(new Version5001());
            versions.Add(new Version5102());
            versions.Add(new Version5201());
            versions.Add(new Version5301());
            versions.Add(new Version5401());
            versions.Add(new Version5501());
            versions.Add(new Version5601());

            ////////////////////////// Major Version 6 //////////////////////////
            versions.Add(new Version6001());

            ////////////////////////// Major Version 7 //////////////////////////
            versions.Add(new Version7001());
            versions.Add(new Version7002());
            versions.Add(new Version7003());
            versions.Add(new Version7004());
            versions.Add(new Version7005());
            versions.Add(new Version7006());
            versions.Add(new Version7007());
            versions.Add(new Version7101());
            versions.Add(new Version7102());
            // Version7200 sets Release 0 and Version7210 sets Release 10, so the last digits of a
            // class name are the release number, not a running count.
            versions.Add(new Version7200());
            versions.Add(new Version7201());
            versions.Add(new Version7210());
            versions.Add(new Version7300());
            versions.Add(new Version7400());
            versions.Add(new Version7401());
            versions.Add(new Version7402());
            versions.Add(new Version7403());
            versions.Add(new Version7405());
            versions.Add(new Version7406());
            versions.Add(new Version7407());
            versions.Add(new Version7408());
            versions.Add(new Version7500());
            versions.Add(new Version7501());
            versions.Add(new Version7502());
            versions.Add(new Version7506());
            versions.Add(new Version7507());
            versions.Add(new Version7508());
            // The last entry need not be the newest: LatestVersion compares FullVersion across the
            // whole list, so insertion order matters only when two entries tie.
            versions.Add(new Version7509());

            return versions;
        }
    }
}
