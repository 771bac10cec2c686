/*
 * Supplies the latest version number and its notes, each read from ProjectEstimatorVersionService
 * whenever a binding asks for it.
 */
using PECore;
using PEVersionService;

namespace PESettingsView
{
	public class VersionViewModel : ViewModelBase
	{
		private ProjectEstimatorVersionService _versionService = new ProjectEstimatorVersionService();
		public VersionViewModel()
		{
		}

		/// <summary>
		/// Joins the parts as version.cycle.sub with the sub-version padded to two digits; for
		/// example, 7, 3 and 5 give "7.3.05".
		/// </summary>
		public string FullVersion => $"{_versionService.GetLatestVersion()}.{_versionService.GetLatestCycle()}.{_versionService.GetLatestSubVersion():00}";

		public string NewFeatures => _versionService.GetNewFeaturesInLatestVersion();

		public string NewTests => _versionService.GetNewTestsInLatestVersion();

		public string FixedBugs => _versionService.GetFixedBugsInLatestVersion();
	}
}
