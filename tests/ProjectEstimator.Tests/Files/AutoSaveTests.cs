/*
 * Tests that autosave copies left by earlier sessions are listed for recovery, newest first, and
 * can then be removed. XDG_CONFIG_HOME is pointed at a fresh temporary folder, so every copy lands
 * there. An estimate goes through FileSystemViewModel and a script goes through the stub source,
 * each with its own AutoSaveService. A later service then lists them. DiscardRecovery removes one
 * copy and CleanupCurrentSession removes the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PECore;
using PEDimesionService;
using PEFiles;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.Files
{
    // The autosave folder lies in the settings folder, which this test points elsewhere.
    [Collection("ProcessWideState")]
    public class AutoSaveTests
    {
        /// <summary>
        /// Stub source that hands back whatever Content holds. Its AutoSaveObsolete accessors drop
        /// every handler, so the event can never reach a subscriber.
        /// </summary>
        private class Source : IAutoSaveSource
        {
            public AutoSaveContent Content;
            public event EventHandler AutoSaveObsolete { add { } remove { } }
            public AutoSaveContent GetAutoSaveContent() { return Content; }
        }

        [Fact]
        public void AutoSavesOfEndedSessionsAreFoundNewestFirstAndDiscarded()
        {
            // The variable is process-wide, so the old value is kept for the finally block, and
            // the test runs in the non-parallel collection.
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string folder = Path.Combine(Path.GetTempPath(), "pe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                // The estimate is serialized through Write, a secondary document hands over its bytes.
                EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
                FileSystemViewModel files = new FileSystemViewModel(model, new DimensionService());
                model.Rows.Add(RowFactory.CreateRow());
                model.InfoModel.Title = "Обект";
                model.IsModelChanged = true;
                AutoSaveService estimate = new AutoSaveService(files);
                estimate.saveNow();
                // Separates the times of the two copies, so the expected order (pex before pe7)
                // does not depend on clock resolution.
                Thread.Sleep(20);
                AutoSaveService script = new AutoSaveService(new Source { Content = new AutoSaveContent { Kind = "pex", Title = "Скрипт", Bytes = new byte[] { 1, 2, 3 } } });
                script.saveNow();
                // An estimate saved since then leaves no copy behind.
                EstimatingModel saved = EstimatingFactory.CreateEstimatingModel();
                FileSystemViewModel savedFiles = new FileSystemViewModel(saved, new DimensionService());
                saved.IsModelChanged = true;
                new AutoSaveService(savedFiles).saveNow();
                // Clearing the flag after saveNow marks the estimate as saved. The list read below
                // holds only two sessions, so this copy is not among them.
                saved.IsModelChanged = false;

                // A service over an empty Source acts as a later session with no copy of its own,
                // so it sees all copies that remain.
                AutoSaveService next = new AutoSaveService(new Source());
                List<RecoveryModel> sessions = next.FindRecoverableSessions();
                Assert.Equal(new[] { "pex", "pe7" }, sessions.Select(s => s.Kind));
                // The script copy holds its raw bytes unchanged. The estimate copy deserializes
                // back into a model with its single row and title.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(sessions[0].AutoSavePath));
                Assert.Single(XMLSerializingService.DeSerializeObject<EstimatingModel>(sessions[1].AutoSavePath).Rows);
                Assert.Equal("Обект", sessions[1].Title);
                // A running session does not offer its own copy.
                Assert.Equal("pe7", Assert.Single(script.FindRecoverableSessions()).Kind);

                // One copy is removed through DiscardRecovery and the other through
                // CleanupCurrentSession of the session that wrote it; after both, nothing is left
                // to offer.
                next.DiscardRecovery(sessions[0]);
                estimate.CleanupCurrentSession();
                Assert.Empty(next.FindRecoverableSessions());
            }
            finally
            {
                // Restores the variable before deleting the folder and everything in it.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                Directory.Delete(folder, true);
            }
        }
    }
}
