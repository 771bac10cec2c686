/*
 * Declares the non-parallel ProcessWideState collection and tests three features against
 * process-wide state: settings that are saved and loaded again, the licence check, and update
 * discovery with file verification. StartServer runs a local StandInServer and sets
 * RequestService.ServerUrlVariable to its BaseUrl, so the client code talks to it. Each server
 * test clears that variable in its finally block. Each server is disposed by its using block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using AccountsServer;
using PEAccessService;
using PECore;
using PESettings;
using Xunit;

namespace ProjectEstimator.Tests.ModelServices
{
    // Settings, the licence and the rounding index are process-wide: these tests run alone.
    [CollectionDefinition(nameof(ProcessWideState), DisableParallelization = true)]
    public class ProcessWideState { }

    [Collection(nameof(ProcessWideState))]
    public class ServerAndSettingsTests
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port. The listener is stopped straight
        /// away, and only the port number goes on to StandInServer. The caller must dispose the
        /// returned server and reset the URL variable.
        /// </summary>
        private static StandInServer StartServer(string updatesFolder)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            StandInServer server = new StandInServer(port, updatesFolder);
            server.Start();
            Environment.SetEnvironmentVariable(RequestService.ServerUrlVariable, server.BaseUrl);
            return server;
        }

        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) keeps folders from different runs
        /// apart.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void SettingsSaveAndLoadRoundTrip()
        {
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Settings read and write under XDG_CONFIG_HOME, so the round trip uses an empty
            // folder of its own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            try
            {
                Settings.CompanyProfile = new CompanyProfileModel { Name = "Строител ООД" };
                Settings.CalculationSettings = new CalculationSettingsModel { CalculationRoindingIndex = 3 };
                Settings.EditSettings = new EditModel { NumberOfLastOpenedFiles = 3 };
                Settings.FileHistory.Push("/tmp/a.pe7");
                Settings.Save();

                // The values held in memory are wiped or changed before Load. The assertions can
                // then only pass if Load restores them from the file, including the rounding
                // index, which it takes from CalculationRoindingIndex.
                Settings.CompanyProfile = null;
                Settings.FileHistory = null;
                MathHelper.RoundingIndex = 2;
                Settings.Load();

                Assert.Equal("Строител ООД", Settings.CompanyProfile.Name);
                Assert.Equal(3, MathHelper.RoundingIndex);
                Assert.Equal(3, Settings.FileHistory.Limit);
                Assert.Equal("/tmp/a.pe7", Assert.Single(Settings.FileHistory.History).FullPath);
                // No saved dimension groups: the two default groups come back.
                Assert.Equal(2, Settings.DimensionSettings.Groups.Count);
            }
            finally
            {
                // RoundingIndex is static, so it is put back to 2 and later tests do not inherit
                // the 3 set by Load.
                MathHelper.RoundingIndex = 2;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            }
        }

        [Fact]
        public void LicenceCheckIsRefusedAndStaysLocked()
        {
            // View models made by other tests listen to LicenseChanged, which is raised through
            // the WPF dispatcher: the check runs here with no listener.
            var listeners = typeof(UserHelper).GetField(nameof(UserHelper.LicenseChanged),
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // The current handlers are kept, so the finally block can give other tests back their
            // listeners.
            object saved = listeners.GetValue(null);
            listeners.SetValue(null, null);
            using (StartServer(NewFolder()))
            {
                try
                {
                    // The server refuses the licence. CheckNow and LastCheck must both report
                    // NoLicense, PE4 stays inactive, and the user's full name is still filled in.
                    UserHelper.Username = "ivan";
                    UserHelper.Password = "secret";

                    Assert.Equal(LicenseCheckResult.NoLicense, UserHelper.CheckNow());
                    Assert.Equal(LicenseCheckResult.NoLicense, UserHelper.LastCheck);
                    Assert.False(UserHelper.IsPE4Active);
                    Assert.Equal("ivan Stand-in", UserHelper.UserFullName);
                }
                finally
                {
                    Environment.SetEnvironmentVariable(RequestService.ServerUrlVariable, null);
                    listeners.SetValue(null, saved);
                }
            }
        }

        [Fact]
        public void UpdateIsFoundDownloadedAndVerified()
        {
            string folder = NewFolder();
            byte[] setup = { 1, 2, 3, 4, 5 };
            // The manifest is made of key=value lines followed by notes. Its sha256 is the
            // uppercase hex hash of the five setup bytes that the server offers for download.
            File.WriteAllBytes(Path.Combine(folder, "PE7-Setup.msi"), setup);
            File.WriteAllText(Path.Combine(folder, "manifest.txt"),
                "version=99.0.0\nfile=PE7-Setup.msi\nsha256=" + Convert.ToHexString(SHA256.HashData(setup)) + "\nnotes:\nНовости");

            using (StandInServer server = StartServer(folder))
            {
                try
                {
                    // A current version of 7.0.0 is older than the manifest's 99.0.0, so an update
                    // is returned. Asking with 99.0.0 itself returns null.
                    UpdateInfo update = new UpdateService().CheckForUpdate("7.0.0");
                    Assert.Equal("99.0.0", update.Version);
                    Assert.Equal("Новости", update.Notes);
                    Assert.Null(new UpdateService().CheckForUpdate("99.0.0"));

                    string download = Path.Combine(folder, "download.msi");
                    // The file comes from the URL in the manifest. It must match the hash, and
                    // changing only its last byte (5 to 6) must make VerifyFile fail.
                    using (WebClient client = new WebClient())
                        client.DownloadFile(new Uri(update.Url), download);
                    Assert.True(UpdateService.VerifyFile(download, update.Sha256));

                    File.WriteAllBytes(download, new byte[] { 1, 2, 3, 4, 6 });
                    Assert.False(UpdateService.VerifyFile(download, update.Sha256));
                }
                finally
                {
                    Environment.SetEnvironmentVariable(RequestService.ServerUrlVariable, null);
                }
            }
        }
    }
}
