/*
 * Checks how the database manager reads the folders inside the user database directory as groups.
 * The test points XDG_CONFIG_HOME at a fresh temporary folder, so the directory starts out
 * missing. It creates the directory through the view model, then adds a group folder with a
 * group.info file and database files, plus a second folder without one. After each refresh it
 * checks codes, names, file counts and that the selection carries over.
 */
using System;
using System.IO;
using System.Linq;
using PECore;
using PESettingsView;
using VelsaVo;
using Xunit;

namespace ProjectEstimator.Tests.EstimatingEditing
{
    /// <summary>
    /// The test changes a process-wide environment variable, so it shares the xUnit collection
    /// whose tests do not run in parallel.
    /// </summary>
    [Collection("ProcessWideState")]
    public class DataBaseManagerTests
    {
        [Fact]
        public void UserGroupsAreReadWithTheirGroupInfoAndKeepTheSelection()
        {
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The GUID in "N" format gives each run its own folder name.
            string root = Path.Combine(Path.GetTempPath(), "pe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            try
            {
                var viewModel = new DataBaseManagerViewModel();
                Assert.Empty(viewModel.Groups);
                viewModel.CreateDirectoryCommand.Execute();
                Assert.True(UserDataBaseDirectory.Exists);
                // Once the directory exists, the create command is disabled.
                Assert.False(viewModel.CreateDirectoryCommand.CanExecute());

                string walls = Path.Combine(UserDataBaseDirectory.Path, "walls");
                Directory.CreateDirectory(walls);
                // Only a.xdb and b.CDB are counted, so the extension check ignores case and skips
                // notes.txt.
                foreach (string name in new[] { "a.xdb", "b.CDB", "notes.txt" })
                    File.WriteAllText(Path.Combine(walls, name), string.Empty);
                // group.info as XdbPublishService writes it: name, code, sub-group code, date.
                File.WriteAllText(Path.Combine(walls, XdbPublishService.GroupInfoFileName),
                    string.Join(XdbPublishService.GroupInfoLineSeparator, "Стени", "WALLS", "W1", "2024-01-01"));
                // A folder without group.info is still listed, and its code is the folder name.
                Directory.CreateDirectory(Path.Combine(UserDataBaseDirectory.Path, "Roofs"));
                viewModel.Refresh();

                Assert.Equal(new[] { "Roofs", "WALLS" }, viewModel.Groups.Select(group => group.Code));
                DataBaseGroupItem wallsGroup = viewModel.Groups[1];
                Assert.Equal("Стени", wallsGroup.Name);
                Assert.Equal(2, wallsGroup.Count);
                // The walls group shows as unlocked.
                Assert.False(wallsGroup.IsLocked);

                viewModel.SelectedGroup = wallsGroup;
                Assert.True(viewModel.RemoveGroupCommand.CanExecute());
                // A refresh builds new items, and the selection is matched back by directory
                // rather than by reference.
                viewModel.Refresh();
                Assert.NotSame(wallsGroup, viewModel.SelectedGroup);
                Assert.Equal(walls, viewModel.SelectedGroup.Directory);
            }
            finally
            {
                // The old value is restored even when it was null, and the temporary tree is
                // deleted recursively.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
