/*
 * Backs the database settings section. It lists read-only groups from the program's locked content
 * folder and editable groups from the user folder, and it runs the commands that create, fill,
 * open and remove user groups. Every command that changes files ends with Refresh and the
 * directory to reselect. Refresh rebuilds Groups from disk and re-evaluates every command's
 * CanExecute. Copying sets the static HasPendingChanges flag, and publishing is handed to the
 * static RunPublishDialog action that the application assigns.
 */
using PECommon.Services;
using PECore;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace PESettingsView
{
    /// <summary>Ред от списъка с папки (групи) за бази данни.</summary>
    public sealed class DataBaseGroupItem
    {
        /// <summary>
        /// Code and Name both start as the folder name and may be replaced from group.info in
        /// AddGroupsFrom.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Counts only the files directly in Directory (not in subfolders) that
        /// DataBaseFile.IsDataBase accepts.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// True for groups under the locked content folder; this view never opens, fills or removes
        /// them.
        /// </summary>
        public bool IsLocked { get; set; }
        public string Directory { get; set; }
        public string State => IsLocked ? "Заключена (на програмата)" : "Потребителска";
    }

    /// <summary>
    /// Подготвя раздел „Бази данни“: показва заключените групи на програмата и потребителските папки,
    /// създава папката, добавя папки и файлове с бази, премахва папка и отваря диалога за публикуване.
    /// </summary>
    public class DataBaseManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// An optional file in a group folder: its first non-blank line replaces the display name,
        /// and its second replaces the code.
        /// </summary>
        private const string GroupInfoFileName = "group.info";
        private DataBaseGroupItem _selectedGroup;

        /// <summary>Отваря диалога за публикуване на базите (задава се от приложението).</summary>
        public static Action RunPublishDialog { get; set; }

        /// <summary>Има ли промени по Базите данни, които още не са заредени.</summary>
        public static bool HasPendingChanges { get; set; }

        /// <summary>
        /// Rebuilt from disk on every Refresh, so item instances do not survive a reload; the
        /// selection is restored by matching Directory.
        /// </summary>
        public ObservableCollection<DataBaseGroupItem> Groups { get; private set; }

        public DataBaseGroupItem SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                // CanExecute is raised again only on a real change, because opening, filling and
                // removing depend on whether the selection is a locked group.
                if (SetProperty(ref _selectedGroup, value))
                    RaiseCanExecute();
            }
        }

        public string UserDirectory => UserDataBaseDirectory.Path;
        public string UserDirectoryState => UserDataBaseDirectory.Exists ? "Папката съществува." : "Папката още не е създадена.";

        private string _status = string.Empty;
        public string Status { get => _status; set => SetProperty(ref _status, value); }

        public HomeCommand CreateDirectoryCommand { get; private set; }
        public HomeCommand OpenDirectoryCommand { get; private set; }
        public HomeCommand NewGroupCommand { get; private set; }
        public HomeCommand OpenGroupCommand { get; private set; }
        public HomeCommand UploadDirectoryCommand { get; private set; }
        public HomeCommand UploadFilesCommand { get; private set; }
        public HomeCommand RemoveGroupCommand { get; private set; }
        public HomeCommand PublishCommand { get; private set; }

        public DataBaseManagerViewModel()
        {
            Groups = new ObservableCollection<DataBaseGroupItem>();
            // Create is available only while the user folder is missing, and Open only once it
            // exists. The three group commands need an unlocked selection. Publish needs
            // RunPublishDialog to be set.
            CreateDirectoryCommand = new HomeCommand(CreateDirectoryExecute, () => !UserDataBaseDirectory.Exists);
            OpenDirectoryCommand = new HomeCommand(OpenDirectoryExecute, () => UserDataBaseDirectory.Exists);
            NewGroupCommand = new HomeCommand(NewGroupExecute);
            UploadDirectoryCommand = new HomeCommand(UploadDirectoryExecute);
            UploadFilesCommand = new HomeCommand(UploadFilesExecute, () => SelectedGroup != null && !SelectedGroup.IsLocked);
            OpenGroupCommand = new HomeCommand(OpenGroupExecute, () => SelectedGroup != null && !SelectedGroup.IsLocked);
            RemoveGroupCommand = new HomeCommand(RemoveGroupExecute, () => SelectedGroup != null && !SelectedGroup.IsLocked);
            PublishCommand = new HomeCommand(PublishExecute, () => RunPublishDialog != null);
            Refresh();
        }

        public void Refresh()
        {
            // Reselects the current group by its path after reloading; if nothing was selected,
            // nothing is selected afterwards.
            Refresh(SelectedGroup != null ? SelectedGroup.Directory : null);
        }

        /// <summary>Презарежда папките и избира повторно тази със зададения път.</summary>
        private void Refresh(string directoryToSelect)
        {
            // Locked groups come first, from the DataBase folder under LockedContentPath, followed
            // by user groups if the user folder exists. Each root is sorted by folder name,
            // ignoring case, and a missing root adds nothing.
            Groups.Clear();
            AddGroupsFrom(Path.Combine(UserDataBaseDirectory.LockedContentPath, "DataBase"), true);
            if (UserDataBaseDirectory.Exists)
                AddGroupsFrom(UserDataBaseDirectory.Path, false);
            // Matching is by path, ignoring case; if the folder no longer exists, nothing is
            // selected.
            SelectedGroup = directoryToSelect == null ? null
                : Groups.FirstOrDefault(g => string.Equals(g.Directory, directoryToSelect, StringComparison.OrdinalIgnoreCase));
            OnPropertyChanged(nameof(UserDirectoryState));
            RaiseCanExecute();
        }

        private void AddGroupsFrom(string root, bool isLocked)
        {
            if (!Directory.Exists(root))
                return;
            foreach (string directory in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                var group = new DataBaseGroupItem
                {
                    Code = Path.GetFileName(directory),
                    Name = Path.GetFileName(directory),
                    Count = CountDataBases(directory),
                    IsLocked = isLocked,
                    Directory = directory,
                };
                string infoFile = Path.Combine(directory, GroupInfoFileName);
                if (File.Exists(infoFile))
                {
                    // Carriage returns are removed so both line-ending styles split the same way.
                    // A blank line keeps the folder-name default; for example, a file containing
                    // "\nTEMPL" keeps the name and sets the code to TEMPL.
                    string[] lines = File.ReadAllText(infoFile).Replace("\r", "").Split('\n');
                    if (lines.Length > 0 && lines[0].Trim().Length > 0) group.Name = lines[0].Trim();
                    if (lines.Length > 1 && lines[1].Trim().Length > 0) group.Code = lines[1].Trim();
                }
                Groups.Add(group);
            }
        }

        /// <summary>
        /// Called after every reload and selection change, because the predicates read the disk and
        /// the selection, which change outside the commands.
        /// </summary>
        private void RaiseCanExecute()
        {
            CreateDirectoryCommand.RaiseCanExecuteChanged();
            OpenDirectoryCommand.RaiseCanExecuteChanged();
            NewGroupCommand.RaiseCanExecuteChanged();
            OpenGroupCommand.RaiseCanExecuteChanged();
            UploadDirectoryCommand.RaiseCanExecuteChanged();
            UploadFilesCommand.RaiseCanExecuteChanged();
            RemoveGroupCommand.RaiseCanExecuteChanged();
            PublishCommand.RaiseCanExecuteChanged();
        }

        private void CreateDirectoryExecute()
        {
            TryExecute.ThisCriticalCode("Създаване на папката за бази", () =>
            {
                UserDataBaseDirectory.Create();
                Status = "Папката е създадена.";
            });
            // Reloads so the state line and the Create and Open buttons match what is now on disk.
            Refresh();
        }

        private void OpenDirectoryExecute()
        {
            TryExecute.ThisCriticalCode("Отваряне на папката за бази", () => Process.Start("explorer.exe", "\"" + UserDataBaseDirectory.Path + "\""));
        }

        private void NewGroupExecute()
        {
            // A null answer or a name that is empty after trimming does nothing; a name containing
            // characters that are invalid in file names only sets a status message.
            string name = MessageDialog.Prompt("Име на папката (групата с бази):", "Нова папка");
            if (name == null)
                return;
            name = name.Trim();
            if (name.Length == 0)
                return;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Status = "Името съдържа знаци, които не могат да са в име на папка.";
                return;
            }
            string directory = Path.Combine(UserDataBaseDirectory.Path, name);
            if (Directory.Exists(directory))
            {
                Status = $"Папка „{name}“ вече съществува.";
                Refresh(directory);
                return;
            }
            TryExecute.ThisCriticalCode("Нова папка за бази", () =>
            {
                Directory.CreateDirectory(directory);
                Status = $"Създадена е папка „{name}“. Добавете в нея бази с „Добави папка“ или „Добави файлове“.";
            });
            // Selects the new folder, which is named from the trimmed input; for example, " Walls
            // " becomes a folder called Walls in the user folder.
            Refresh(directory);
        }

        private void OpenGroupExecute()
        {
            DataBaseGroupItem group = SelectedGroup;
            if (group == null || group.IsLocked)
                return;
            TryExecute.ThisCriticalCode("Отваряне на папката", () => Process.Start("explorer.exe", "\"" + group.Directory + "\""));
        }

        private void UploadDirectoryExecute()
        {
            // If an unlocked group is selected, the picked folder is added to that group;
            // otherwise the picked folder becomes one or more new groups.
            DataBaseGroupItem target = SelectedGroup != null && !SelectedGroup.IsLocked ? SelectedGroup : null;
            string source = FolderPicker.Pick(target != null
                ? $"Папка с бази данни (.xdb, .cdb) за добавяне в „{target.Code}“"
                : "Папка с бази данни (.xdb, .cdb)");
            if (source == null)
                return;

            string select = target != null ? target.Directory : null;
            TryExecute.ThisCriticalCode("Добавяне на папка с бази", () =>
            {
                // A source that lies inside the user folder, or contains it, is refused, so the
                // user folder is never copied into itself.
                if (UserDataBaseDirectory.Exists && (IsInside(source, UserDataBaseDirectory.Path) || IsInside(UserDataBaseDirectory.Path, source)))
                {
                    Status = "Избраната папка вече е в папката за бази.";
                    return;
                }
                UserDataBaseDirectory.Create();
                int groups = 0;
                int total = 0;
                if (target != null)
                {
                    // всички бази от избраната папка и подпапките ѝ се прибавят към избраната група, без описанието на групата
                    total += CopyGroup(source, target.Directory, withGroupInfo: false);
                    // Subfolders at every depth are flattened into the single target folder, so
                    // files with the same name overwrite each other, and the target's own
                    // group.info is not touched.
                    foreach (string sub in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                        total += CopyGroup(sub, target.Directory, withGroupInfo: false);
                    groups = total > 0 ? 1 : 0;
                }
                else if (CountDataBases(source) > 0)
                {
                    // папка с бази дава група с нейното име
                    select = Path.Combine(UserDataBaseDirectory.Path, Path.GetFileName(source.TrimEnd('\\', '/')));
                    total += CopyGroup(source, select, withGroupInfo: true);
                    groups++;
                }
                else
                {
                    // всяка подпапка с бази става отделна група
                    foreach (string directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                    {
                        if (CountDataBases(directory) == 0)
                            continue;
                        total += CopyGroup(directory, Path.Combine(UserDataBaseDirectory.Path, Path.GetFileName(directory)), withGroupInfo: true);
                        groups++;
                    }
                }
                // Set only when at least one database was copied; a group.info file on its own
                // does not count.
                if (total > 0)
                    HasPendingChanges = true;
                Status = total == 0 ? "В избраната папка няма бази данни (.xdb или .cdb)."
                    : target != null ? $"Добавени са {total} бази в „{target.Code}“. Ще се заредят при затваряне на този екран."
                    : $"Добавени са {total} бази в {groups} групи. Ще се заредят при затваряне на този екран.";
            });
            // Reselects the target group or the single new group; when several groups were
            // created, select is null and nothing is selected.
            Refresh(select);
        }

        private void UploadFilesExecute()
        {
            DataBaseGroupItem group = SelectedGroup;
            if (group == null || group.IsLocked)
                return;
            var dialog = new OpenFileDialog
            {
                Title = $"Бази данни за добавяне в „{group.Code}“",
                Filter = "Бази данни (*.xdb;*.cdb)|*.xdb;*.cdb|Отворени бази (*.xdb)|*.xdb|Криптирани бази (*.cdb)|*.cdb|"
                       + "Описание на група (group.info)|group.info",
                Multiselect = true,
            };
            if (dialog.ShowDialog() != true)
                return;
            TryExecute.ThisCriticalCode("Добавяне на бази", () =>
            {
                int added = 0;
                foreach (string file in dialog.FileNames)
                {
                    string name = Path.GetFileName(file);
                    if (PECommon.Helpers.DataBaseReader.DataBaseFile.IsDataBase(name)
                        || string.Equals(name, GroupInfoFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(file, Path.Combine(group.Directory, name), true);
                        added++;
                    }
                }
                if (added > 0)
                    HasPendingChanges = true;
                // This count includes group.info, unlike the folder upload, which counts only
                // databases.
                Status = $"Добавени са {added} файла в „{group.Code}“. Ще се заредят при затваряне на този екран.";
            });
            Refresh(group.Directory);
        }

        private void RemoveGroupExecute()
        {
            DataBaseGroupItem group = SelectedGroup;
            if (group == null || group.IsLocked)
                return;
            DialogService.Confirm("Премахване на папка", $"Папка „{group.Code}“ ({group.Count} бази) ще бъде изтрита заедно с базите в нея:\n{group.Directory}\n\nДа я изтрия ли?",
                delegate (object sender, WindowClosedEventArgs args)
                {
                    // Deletion waits for the confirm dialog; an unset or false DialogResult keeps
                    // the folder.
                    if (!args.DialogResult.GetValueOrDefault())
                        return;
                    TryExecute.ThisCriticalCode("Премахване на папка", () =>
                    {
                        // Deletes the folder, recursively with its databases, only when it lies
                        // inside the user folder and UserDataBaseDirectory.IsLocked does not
                        // report it.
                        if (IsInside(group.Directory, UserDataBaseDirectory.Path) && !UserDataBaseDirectory.IsLocked(group.Directory))
                            Directory.Delete(group.Directory, true);
                        HasPendingChanges = true;
                        Status = "Папката е премахната.";
                    });
                    // Passing null clears the selection, because the removed group is gone from
                    // the list.
                    Refresh(null);
                }, 400);
        }

        /// <summary>Отваря диалога за публикуване, ако приложението го е задало.</summary>
        private void PublishExecute()
        {
            if (RunPublishDialog != null)
                RunPublishDialog();
        }

        /// <summary>Копира базите (и при withGroupInfo описанието) от папка в група; връща броя на копираните бази.</summary>
        private static int CopyGroup(string source, string target, bool withGroupInfo)
        {
            // The target folder is created even if nothing is copied. Only files directly in
            // source are read, and existing copies are overwritten.
            Directory.CreateDirectory(target);
            int copied = 0;
            foreach (string file in Directory.GetFiles(source))
            {
                string name = Path.GetFileName(file);
                bool database = PECommon.Helpers.DataBaseReader.DataBaseFile.IsDataBase(name);
                if (database || (withGroupInfo && string.Equals(name, GroupInfoFileName, StringComparison.OrdinalIgnoreCase)))
                {
                    File.Copy(file, Path.Combine(target, name), true);
                    // group.info is copied but not counted; for example, a folder with 3 databases
                    // and a group.info returns 3.
                    if (database)
                        copied++;
                }
            }
            return copied;
        }

        private static int CountDataBases(string directory)
        {
            return Directory.GetFiles(directory).Count(PECommon.Helpers.DataBaseReader.DataBaseFile.IsDataBase);
        }

        private static bool IsInside(string path, string root)
        {
            // Both paths end in a single backslash so that a sibling sharing a prefix is not
            // treated as inside: "C:\DataX\" does not start with "C:\Data\". Two equal paths count
            // as inside.
            string normalized = Path.GetFullPath(path).TrimEnd('\\', '/') + "\\";
            string normalizedRoot = Path.GetFullPath(root).TrimEnd('\\', '/') + "\\";
            return normalized.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase);
        }
    }
}
