/*
 * Detects the export version from the header row and, when it is recognized, switches Config's
 * shared column names to that version, so it must run before any parsing that reads Config. It
 * always returns exactly one message: Information naming the version, or Error when no version is
 * detected, in which case Config is left as it was.
 */
using System.Collections.Generic;

using PECore;

namespace PEImports
{
    internal class VersionValidator : ValidationBase<string[]>
    {
        public override List<ValidationMessageModel> Validate(string[] content)
        {
            var result = new List<ValidationMessageModel>();

            var version = Config.DetectVersion(content);

            if (version != BuildingVersion.None)
            {
                Config.SetVersion(version);
            }

            var message = version != BuildingVersion.None ?
                new ValidationMessageModel()
                {
                    ErrorType = ValidationType.None,
                    Message = string.Format("Версията на експорта е {0}", version.GetDescription())
                } :
                new ValidationMessageModel()
                {
                    ErrorType = ValidationType.Error,
                    Message = "Версията на експорта не е разпозната."
                };

            return new List<ValidationMessageModel> { message };
        }
    }
}
