/*
 * Finds script add-ons on disk, parses and hashes each one, and keeps the settings the user chose
 * for them. PluginCatalog scans the personal, company and samples folders into PluginInfo objects
 * and swaps in a sorted snapshot on each Reload. Folder watchers and a 500 ms debounce timer
 * trigger that reload and raise Changed. PluginFileWatcher follows one file and reports only real
 * content changes, judged by hash. PluginSettings keeps disabled file paths and write grants keyed
 * by content hash in an XML file. SheetAddress turns A1-style addresses into row and column
 * numbers and back, and explains Cyrillic letters typed by mistake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SysaRio
{
    /// <summary>
    /// One loaded script file. The text is parsed and hashed once in the constructor, and every
    /// header-based property reads from that parsed Program.
    /// </summary>
    public sealed class PluginInfo
    {
        public PluginInfo(string filePath, bool isCompany, string text)
            : this(filePath, isCompany ? PluginOrigin.Company : PluginOrigin.Personal, text)
        {
        }

        /// <summary>
        /// A null text is stored as empty, so parsing and hashing always receive a string. A file
        /// that could not be read still yields an object with an empty program.
        /// </summary>
        public PluginInfo(string filePath, PluginOrigin origin, string text)
        {
            FilePath = filePath;
            Origin = origin;
            Text = text ?? string.Empty;
            Program = ScriptParser.Parse(Text);
            Hash = ComputeHash(Text);
        }

        public string FilePath { get; private set; }

        public string FileName
        {
            get { return Path.GetFileName(FilePath); }
        }

        public PluginOrigin Origin { get; private set; }

        public bool IsCompany
        {
            get { return Origin == PluginOrigin.Company; }
        }

        public bool IsSample
        {
            get { return Origin == PluginOrigin.Samples; }
        }

        /// <summary>
        /// Set only by PluginCatalog.Reload on sample entries whose name is also used by a personal
        /// or company plugin.
        /// </summary>
        public bool IsReplaced { get; internal set; }

        public string OriginName
        {
            get
            {
                if (Origin == PluginOrigin.Company) return "фирмена";
                if (Origin == PluginOrigin.Samples) return "примери";
                return "лична";
            }
        }

        public string Text { get; private set; }

        public ScriptProgram Program { get; private set; }

        public string Hash { get; private set; }

        public PluginHeader Header
        {
            get { return Program.Header; }
        }

        /// <summary>
        /// Scripts without a plugin header fall back to the file name without extension. For
        /// example, "Tools/sum.pex" gives "sum".
        /// </summary>
        public string Name
        {
            get { return Header.IsPlugin ? Header.Name : Path.GetFileNameWithoutExtension(FilePath); }
        }

        public string Version
        {
            get { return Header.Version ?? string.Empty; }
        }

        public string Author
        {
            get { return Header.Author ?? string.Empty; }
        }

        public string Description
        {
            get { return Header.Description ?? string.Empty; }
        }

        public string Category
        {
            get { return Header.Category ?? string.Empty; }
        }

        public bool CanWriteEstimate
        {
            get { return Header.CanWriteEstimate; }
        }

        public bool CanWriteSchedule
        {
            get { return Header.CanWriteSchedule; }
        }

        public bool CanUseFiles
        {
            get { return Header.CanUseFiles; }
        }

        public bool NeedsApproval
        {
            get { return Header.NeedsApproval; }
        }

        /// <summary>
        /// Builds a readable list of the write rights. No rights gives an empty string and one
        /// right gives it alone. Three rights give "a, b и c": the last item is joined with " и "
        /// and the others with ", ".
        /// </summary>
        public string RightsText
        {
            get
            {
                List<string> rights = new List<string>();
                if (CanWriteEstimate) rights.Add("запис в сметката");
                if (CanWriteSchedule) rights.Add("запис в графика");
                if (CanUseFiles) rights.Add("файлове");
                if (rights.Count <= 1) return string.Join(string.Empty, rights);
                return string.Join(", ", rights.Take(rights.Count - 1)) + " и " + rights[rights.Count - 1];
            }
        }

        public IList<ScriptDiagnostic> Errors
        {
            get { return Program.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error).ToList(); }
        }

        public bool HasErrors
        {
            get { return Program.HasErrors; }
        }

        /// <summary>
        /// A script without a plugin header is never offered anywhere. A header listing Everywhere
        /// matches any place name.
        /// </summary>
        public bool IsFor(string place)
        {
            if (!Header.IsPlugin) return false;
            return Header.Where.Contains(place) || Header.Where.Contains(PluginCatalog.Everywhere);
        }

        /// <summary>
        /// SHA-256 over the UTF-8 bytes, returned as 64 uppercase hex characters with the dashes
        /// from BitConverter removed. Write grants in PluginSettings are keyed by this value.
        /// </summary>
        private static string ComputeHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(bytes).Replace("-", string.Empty);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Keeps the current list of plugins from up to three folders. The list is replaced as a whole
    /// under _lock, so readers always get a full snapshot, never a half-built one.
    /// </summary>
    public sealed class PluginCatalog : IDisposable
    {
        public const string Extension = ".pex";
        public const string Start = "СТАРТ";
        public const string Estimate = "СМЕТКА";
        public const string Schedule = "ГРАФИК";
        public const string Quantities = "КОЛИЧЕСТВА";
        public const string Database = "БАЗА";
        public const string Everywhere = "ВСЯКЪДЕ";

        /// <summary>
        /// Guards _plugins, _watchers, _debounce and _disposed. Watcher callbacks and timer
        /// callbacks arrive on other threads.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        private List<PluginInfo> _plugins = new List<PluginInfo>();
        private Timer _debounce;
        private bool _disposed;

        public PluginCatalog(string personalFolder, string companyFolder)
            : this(personalFolder, companyFolder, null)
        {
        }

        /// <summary>
        /// Blank company or samples folders become null, so Load and Watch skip them. The personal
        /// folder is kept exactly as passed.
        /// </summary>
        public PluginCatalog(string personalFolder, string companyFolder, string samplesFolder)
        {
            PersonalFolder = personalFolder;
            CompanyFolder = string.IsNullOrWhiteSpace(companyFolder) ? null : companyFolder.Trim();
            SamplesFolder = string.IsNullOrWhiteSpace(samplesFolder) ? null : samplesFolder.Trim();
        }

        /// <summary>
        /// Every read first tries to move the old sibling folder "Плъгини" to the new name. The
        /// move runs only while the new folder is missing, so in effect it happens once, and I/O or
        /// access errors are swallowed.
        /// </summary>
        public static string DefaultPersonalFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PE", "Скриптове");
                MoveOldPersonalFolder(folder);
                return folder;
            }
        }

        private static void MoveOldPersonalFolder(string folder)
        {
            try
            {
                string old = Path.Combine(Path.GetDirectoryName(folder), "Плъгини");
                if (Directory.Exists(old) && !Directory.Exists(folder))
                    Directory.Move(old, folder);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        // Why: comes inside the installation, so it is updated only by updating PE and needs no rights
        // in Program Files.
        public static string DefaultSamplesFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Plugins"); }
        }

        public string PersonalFolder { get; private set; }

        public string CompanyFolder { get; private set; }

        public string SamplesFolder { get; private set; }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while a reload replaces
        /// the list.
        /// </summary>
        public IList<PluginInfo> Plugins
        {
            get
            {
                lock (_lock) return _plugins.ToList();
            }
        }

        /// <summary>
        /// Raised from the debounce timer's thread-pool thread after a reload, not on the thread
        /// that called Watch.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// The list is built without holding the lock, so file I/O never blocks readers. Load order
        /// is personal, company, then samples, but only the final sort decides display order.
        /// </summary>
        public void Reload()
        {
            List<PluginInfo> plugins = new List<PluginInfo>();
            Load(plugins, PersonalFolder, PluginOrigin.Personal);
            Load(plugins, CompanyFolder, PluginOrigin.Company);
            Load(plugins, SamplesFolder, PluginOrigin.Samples);

            // Names claimed by personal or company plugins hide samples with the same name. The
            // comparison uses the current culture and ignores case, so a personal "Report"
            // replaces a sample "report".
            HashSet<string> claimed = new HashSet<string>(plugins.Where(x => !x.IsSample && x.Header.IsPlugin)
                .Select(x => x.Name), StringComparer.CurrentCultureIgnoreCase);
            foreach (PluginInfo sample in plugins.Where(x => x.IsSample))
                sample.IsReplaced = sample.Header.IsPlugin && claimed.Contains(sample.Name);

            // Sorts by name in the current culture ignoring case. Equal names are ordered by path,
            // which keeps the order stable between reloads.
            plugins.Sort((left, right) =>
            {
                int byName = string.Compare(left.Name, right.Name, StringComparison.CurrentCultureIgnoreCase);
                return byName != 0 ? byName : string.Compare(left.FilePath, right.FilePath, StringComparison.OrdinalIgnoreCase);
            });

            lock (_lock) _plugins = plugins;
        }

        /// <summary>
        /// Drops scripts with parse errors, replaced samples, and scripts not declared for this
        /// place. The enabled flag in PluginSettings is not consulted here.
        /// </summary>
        public IList<PluginInfo> For(string place)
        {
            return Plugins.Where(x => !x.HasErrors && !x.IsReplaced && x.IsFor(place)).ToList();
        }

        /// <summary>
        /// Compares paths ordinally ignoring case, so a path that differs only in letter case still
        /// matches.
        /// </summary>
        public PluginInfo Find(string filePath)
        {
            return Plugins.FirstOrDefault(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Starts the folder watchers at most once. A second call, or a call after Dispose, does
        /// nothing.
        /// </summary>
        public void Watch()
        {
            lock (_lock)
            {
                if (_disposed || _watchers.Count > 0) return;

                // The personal folder is created so it can be watched even on a first run. The
                // company folder is never created, only watched if it already exists.
                try { if (!string.IsNullOrEmpty(PersonalFolder)) Directory.CreateDirectory(PersonalFolder); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }

                // Samples change only with an update, watching them would be watching a frozen folder.
                foreach (string folder in new[] { PersonalFolder, CompanyFolder })
                {
                    if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                    _watchers.Add(CreateWatcher(folder));
                    _watchers.Add(CreateFolderWatcher(folder));
                }
            }
        }

        /// <summary>
        /// The "*.pex" filter covers files in all subfolders. Renaming, moving or deleting a
        /// subfolder is reported by the watcher from CreateFolderWatcher.
        /// </summary>
        private FileSystemWatcher CreateWatcher(string folder)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(folder, "*" + Extension)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size,
            };
            FileSystemEventHandler change = (sender, args) => ScheduleReload();
            watcher.Changed += change;
            watcher.Created += change;
            watcher.Deleted += change;
            watcher.Renamed += (sender, args) => ScheduleReload();
            // On Error some events may have been lost, and a full rescan recovers the true state
            // of the folder.
            watcher.Error += (sender, args) => ScheduleReload();
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private FileSystemWatcher CreateFolderWatcher(string folder)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(folder)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.DirectoryName,
            };
            FileSystemEventHandler change = (sender, args) => ScheduleReload();
            watcher.Created += change;
            watcher.Deleted += change;
            watcher.Renamed += (sender, args) => ScheduleReload();
            watcher.Error += (sender, args) => ScheduleReload();
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        /// <summary>
        /// Debounce: each event pushes the one-shot timer 500 ms further out. A burst of saves
        /// therefore leads to a single Reload 500 ms after the last event. The timer is created on
        /// the first event and reused after that.
        /// </summary>
        private void ScheduleReload()
        {
            lock (_lock)
            {
                if (_disposed) return;
                if (_debounce == null) _debounce = new Timer(OnDebounce, null, 500, Timeout.Infinite);
                else _debounce.Change(500, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so Changed handlers that touch the UI must marshal to it
        /// themselves.
        /// </summary>
        private void OnDebounce(object state)
        {
            if (_disposed) return;
            Reload();
            EventHandler handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds every *.pex file under the folder, searching recursively. A folder that does not
        /// exist, or cannot be listed, adds nothing and leaves the other folders unaffected.
        /// </summary>
        private static void Load(List<PluginInfo> plugins, string folder, PluginOrigin origin)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;

            string[] paths;
            try { paths = Directory.GetFiles(folder, "*" + Extension, SearchOption.AllDirectories); }
            catch (Exception) { return; }

            foreach (string path in paths)
            {
                string text;
                try { text = ReadShared(path); }
                catch (Exception) { continue; } // Why: one inaccessible file must not kill the whole catalog.

                plugins.Add(new PluginInfo(path, origin, text));
            }
        }

        /// <summary>
        /// Opens the file with read, write and delete sharing, so a file another program holds open
        /// for writing can still be read. A byte order mark in the file overrides the UTF-8
        /// default.
        /// </summary>
        internal static string ReadShared(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// After _disposed is set, ScheduleReload stops arming the timer. The timer and the
        /// watchers are disposed under the same lock that ScheduleReload takes.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                foreach (FileSystemWatcher watcher in _watchers) watcher.Dispose();
                _watchers.Clear();
                if (_debounce != null) { _debounce.Dispose(); _debounce = null; }
            }
        }
    }

    /// <summary>
    /// Follows one script file and raises Changed with a freshly parsed PluginInfo, but only when
    /// the content hash differs from the last known one. Saves that leave the text unchanged are
    /// ignored.
    /// </summary>
    public sealed class PluginFileWatcher : IDisposable
    {
        private readonly string _filePath;
        private readonly PluginOrigin _origin;
        private FileSystemWatcher _watcher;
        private Timer _debounce;
        private string _hash;
        private bool _disposed;
        private readonly object _lock = new object();

        public PluginFileWatcher(PluginInfo plugin)
        {
            if (plugin == null) throw new ArgumentNullException("plugin");

            _filePath = plugin.FilePath;
            _origin = plugin.Origin;
            _hash = plugin.Hash;

            string folder = Path.GetDirectoryName(_filePath);
            // If the folder is missing at construction, no watcher is created and Changed never
            // fires.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;

            // Created and Renamed are handled as well as Changed, so editors that save through a
            // temporary file and a rename are noticed. Deleted is not handled, and a missing file
            // is ignored in OnDebounce.
            _watcher = new FileSystemWatcher(folder, Path.GetFileName(_filePath))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
            };
            FileSystemEventHandler change = (sender, args) => ScheduleReload();
            _watcher.Changed += change;
            _watcher.Created += change;
            _watcher.Renamed += (sender, args) => ScheduleReload();
            _watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<PluginChangedEventArgs> Changed;

        private void ScheduleReload()
        {
            lock (_lock)
            {
                if (_disposed) return;
                if (_debounce == null) _debounce = new Timer(OnDebounce, null, 500, Timeout.Infinite);
                else _debounce.Change(500, Timeout.Infinite);
            }
        }

        /// <summary>
        /// A failed read re-arms the timer, so reading is retried every 500 ms until it succeeds or
        /// the object is disposed.
        /// </summary>
        private void OnDebounce(object state)
        {
            string text;
            try
            {
                if (!File.Exists(_filePath)) return;
                text = PluginCatalog.ReadShared(_filePath);
            }
            catch (Exception)
            {
                // Mid-rewrite again - give it a bit more time.
                ScheduleReload();
                return;
            }

            PluginInfo plugin = new PluginInfo(_filePath, _origin, text);

            lock (_lock)
            {
                // Checking and updating the hash under the lock makes sure each distinct content
                // is reported once. It also stops the event after Dispose.
                if (_disposed || plugin.Hash == _hash) return;
                _hash = plugin.Hash;
            }

            // The handler runs outside the lock on the timer's thread-pool thread.
            EventHandler<PluginChangedEventArgs> handler = Changed;
            if (handler != null) handler(this, new PluginChangedEventArgs(plugin));
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                if (_watcher != null) { _watcher.Dispose(); _watcher = null; }
                if (_debounce != null) { _debounce.Dispose(); _debounce = null; }
            }
        }
    }

    public sealed class PluginChangedEventArgs : EventArgs
    {
        public PluginChangedEventArgs(PluginInfo plugin)
        {
            Plugin = plugin;
        }

        public PluginInfo Plugin { get; private set; }
    }

    /// <summary>
    /// Disabled scripts are stored by file path, so moving or renaming a file enables it again.
    /// Write grants are stored by content hash, so any edit withdraws consent, and identical text
    /// at two paths shares one grant.
    /// </summary>
    public sealed class PluginSettings
    {
        /// <summary>
        /// Compared ignoring case, matching the case-insensitive path lookup in PluginCatalog.Find.
        /// </summary>
        private readonly HashSet<string> _disabled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Compared ordinally. ComputeHash always produces uppercase hex, and Load stores the
        /// trimmed text exactly as written in the file.
        /// </summary>
        private readonly HashSet<string> _grantedHashes = new HashSet<string>(StringComparer.Ordinal);

        public PluginSettings()
        {
            // Why: a fresh install, or one that never set the folder, has no configured firm folder.
            CompanyFolder = string.Empty;
        }

        public static string DefaultPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PE", "ПЕ Скрипт.xml"); }
        }

        public string CompanyFolder { get; set; }

        public bool IsEnabled(PluginInfo plugin)
        {
            return plugin != null && !_disabled.Contains(plugin.FilePath);
        }

        public void SetEnabled(PluginInfo plugin, bool enabled)
        {
            if (plugin == null) return;
            if (enabled) _disabled.Remove(plugin.FilePath);
            else _disabled.Add(plugin.FilePath);
        }

        public bool IsWriteGranted(PluginInfo plugin)
        {
            return plugin != null && _grantedHashes.Contains(plugin.Hash);
        }

        // Why: the consent binds to the exact content of the file - a changed script needs consent again.
        public void GrantWrite(PluginInfo plugin)
        {
            if (plugin != null) _grantedHashes.Add(plugin.Hash);
        }

        public void RevokeWrite(PluginInfo plugin)
        {
            if (plugin != null) _grantedHashes.Remove(plugin.Hash);
        }

        /// <summary>
        /// Returns defaults for a missing or empty path. If parsing fails partway, the object keeps
        /// whatever was read before the exception.
        /// </summary>
        public static PluginSettings Load(string path)
        {
            PluginSettings settings = new PluginSettings();
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return settings;

                XElement root = XDocument.Load(path).Root;
                if (root == null) return settings;

                // Casting a missing element to string gives null, which is stored as empty so
                // CompanyFolder is never null after Load.
                settings.CompanyFolder = (string)root.Element("CompanyFolder") ?? string.Empty;

                foreach (XElement element in root.Elements("Disabled"))
                {
                    // Blank entries are skipped and values are trimmed. Duplicates collapse
                    // because the store is a set.
                    if (!string.IsNullOrWhiteSpace(element.Value)) settings._disabled.Add(element.Value.Trim());
                }
                foreach (XElement element in root.Elements("GrantedWrite"))
                {
                    if (!string.IsNullOrWhiteSpace(element.Value)) settings._grantedHashes.Add(element.Value.Trim());
                }
            }
            catch (Exception)
            {
                // Bad settings only cost the user their choices - never the start of the application.
            }
            return settings;
        }

        /// <summary>
        /// Unlike Load, errors are not caught here and reach the caller. Entries are sorted so the
        /// same settings always produce the same file.
        /// </summary>
        public void Save(string path)
        {
            XElement root = new XElement("PluginSettings",
                new XElement("CompanyFolder", CompanyFolder ?? string.Empty),
                _disabled.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Select(x => new XElement("Disabled", x)),
                _grantedHashes.OrderBy(x => x, StringComparer.Ordinal).Select(x => new XElement("GrantedWrite", x)));

            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);

            // The XML, with a UTF-8 byte order mark, goes to a temporary file first. File.Replace
            // then swaps it in, so a failed write leaves the previous settings file in place.
            string temp = path + ".tmp";
            using (StreamWriter writer = new StreamWriter(temp, false, new UTF8Encoding(true)))
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(writer);

            if (File.Exists(path)) File.Replace(temp, path, null);
            else File.Move(temp, path);
        }
    }

    // Converting between a1 notation and numbers.
    public static class SheetAddress
    {
        /// <summary>
        /// Sheet limits: column 16384 is "XFD" (24·676 + 6·26 + 4), and a row of 1048576 has seven
        /// digits.
        /// </summary>
        public const int MaxRow = 1048576;
        public const int MaxColumn = 16384;

        /// <summary>
        /// Each Cyrillic letter maps to the Latin letter at the same index. The first pair maps
        /// letters that look alike, for example Cyrillic "В" at index 1 gives "B". The second pair
        /// maps by sound, for example "Д" at index 3 gives "D".
        /// </summary>
        private const string LookAlikeCyrillic = "АВСЕНКМОРТХУаеорсхук";
        private const string LookAlikeLatin = "ABCEHKMOPTXYAEOPCXYK";
        private const string PhoneticCyrillic = "АБЦДЕФГХИЙКЛМНОПЯРСТУЖВЬЪЗ";
        private const string PhoneticLatin = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Bijective base 26, with no zero digit. For 28: (28-1)%26 = 1 gives "B", then (28-1)/26 =
        /// 1 gives "A", so the result is "AB". Zero or a negative number returns an empty string.
        /// </summary>
        public static string ColumnName(int column)
        {
            StringBuilder sb = new StringBuilder();
            while (column > 0)
            {
                int rem = (column - 1) % 26;
                sb.Insert(0, (char)('A' + rem));
                column = (column - 1) / 26;
            }
            return sb.ToString();
        }

        /// <summary>
        /// For example, Of(7, 2) returns "B7". The row is written with the invariant culture, so it
        /// never has group separators.
        /// </summary>
        public static string Of(int row, int column)
        {
            return ColumnName(column) + row.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The reverse of ColumnName, ignoring case: "AB" gives 1·26 + 2 = 28. Zero means failure,
        /// returned for empty text, more than three letters, a character outside A–Z, or a value
        /// past MaxColumn such as "XFE" = 16385.
        /// </summary>
        public static int ColumnNumber(string letters)
        {
            if (string.IsNullOrEmpty(letters) || letters.Length > 3) return 0;
            int n = 0;
            foreach (char ch in letters)
            {
                char u = char.ToUpperInvariant(ch);
                if (u < 'A' || u > 'Z') return 0;
                n = n * 26 + (u - 'A' + 1);
            }
            return n <= MaxColumn ? n : 0;
        }

        // Accepts:  A1,  $A$1,  A1:G10
        public static bool TryParse(string text, out CellRange range, out string error)
        {
            // The out values are always assigned, so on failure range holds cell 1,1 and error
            // holds a message.
            range = new CellRange(1, 1);
            error = null;

            string t = (text ?? string.Empty).Trim();

            // The Cyrillic check runs first, so a mistyped letter gets its specific hint instead
            // of the generic error.
            string hint = CyrillicHint(t);
            if (hint != null) { error = hint; return false; }

            // More than one colon is rejected. A trailing colon, as in "A1:", leaves an empty
            // second part that TryParseCell rejects, which reports the range error.
            string[] parts = t.Split(':');
            if (parts.Length > 2 || t.Length == 0)
            {
                error = "„" + t + "“ не е адрес на клетка (A1, B7, A1:G10)";
                return false;
            }

            int r1, c1;
            if (!TryParseCell(parts[0], out r1, out c1))
            {
                error = "„" + t + "“ не е адрес на клетка (A1, B7, A1:G10)";
                return false;
            }
            if (parts.Length == 1)
            {
                range = new CellRange(r1, c1);
                return true;
            }

            int r2, c2;
            if (!TryParseCell(parts[1], out r2, out c2))
            {
                error = "„" + t + "“ не е обхват (A1:G10)";
                return false;
            }
            range = new CellRange(r1, c1, r2, c2);
            return true;
        }

        /// <summary>
        /// All dollar signs are removed, so "$B$7" parses as column 2, row 7. The text must be
        /// letters followed by digits, with at least one of each.
        /// </summary>
        public static bool TryParseCell(string text, out int row, out int column)
        {
            row = 0;
            column = 0;
            string t = (text ?? string.Empty).Trim().Replace("$", string.Empty);

            int i = 0;
            while (i < t.Length && char.IsLetter(t[i])) i++;
            // char.IsLetter also accepts Cyrillic letters, but ColumnNumber then returns 0 for
            // them, so they still fail.
            if (i == 0 || i == t.Length) return false;

            column = ColumnNumber(t.Substring(0, i));
            if (column == 0) return false;

            string digits = t.Substring(i);
            foreach (char ch in digits) { if (ch < '0' || ch > '9') return false; }
            // Only ASCII digits are accepted. Leading zeros count toward the seven-digit limit, so
            // "A00000001" fails. Row 0 and rows past MaxRow fail too.
            if (digits.Length > 7 || !int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out row)) return false;
            return row >= 1 && row <= MaxRow;
        }

        /// <summary>
        /// A double is accepted when it is within 1e-9 of a whole number from 1 to MaxColumn, so
        /// 3.0000000001 becomes column 3. Any other value goes through ValueOps.ToText and is read
        /// as column letters.
        /// </summary>
        public static bool TryParseColumn(object value, out int column, out string error)
        {
            error = null;
            column = 0;

            if (value is double)
            {
                double d = (double)value;
                if (Math.Abs(d - Math.Round(d)) < 1e-9 && d >= 1 && d <= MaxColumn)
                {
                    column = (int)Math.Round(d);
                    return true;
                }
                error = "колоната е от 1 до " + MaxColumn + " или букви („C“)";
                return false;
            }

            string t = ValueOps.ToText(value).Trim().Replace("$", string.Empty);
            string hint = CyrillicHint(t);
            if (hint != null) { error = hint; return false; }
            column = ColumnNumber(t);
            if (column > 0) return true;
            error = "„" + t + "“ не е колона (A, C, AB)";
            return false;
        }

        /// <summary>
        /// Parses "5" or "5:12", with dollar signs removed. Parts are trimmed before parsing, and
        /// NumberStyles.None rejects signs and inner spaces.
        /// </summary>
        public static bool TryParseRows(string text, out int top, out int bottom)
        {
            top = 0;
            bottom = 0;
            string[] parts = (text ?? string.Empty).Replace("$", string.Empty).Split(':');
            if (parts.Length > 2) return false;
            if (!int.TryParse(parts[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out top)) return false;
            bottom = top;
            if (parts.Length == 2 && !int.TryParse(parts[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out bottom)) return false;
            // Reversed bounds are swapped, so "10:3" gives rows 3 to 10. The range check runs
            // after the swap: top must be at least 1 and bottom at most MaxRow.
            if (bottom < top) { int swap = top; top = bottom; bottom = swap; }
            return top >= 1 && bottom <= MaxRow;
        }

        /// <summary>
        /// Returns null when the text has no character in the Cyrillic block U+0400–U+04FF.
        /// Otherwise it returns a message quoting the text, naming the first Cyrillic character and
        /// suggesting a Latin spelling. For Cyrillic "В7" the suggestion is "B7".
        /// </summary>
        public static string CyrillicHint(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;

            int first = -1;
            bool cyrillic = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsCyrillic(text[i])) continue;
                cyrillic = true;
                if (first < 0) first = i;
            }
            if (!cyrillic) return null;

            StringBuilder latin = new StringBuilder(text.Length);
            foreach (char ch in text) latin.Append(ToLatin(ch));

            // The suggestion is uppercased, so lowercase look-alikes such as "а" appear as capital
            // letters.
            return "„" + text + "“ е с кирилско „" + text[first] + "“ - адресите са с латински букви ("
                + latin.ToString().ToUpperInvariant() + ")";
        }

        private static bool IsCyrillic(char c)
        {
            return c >= '\u0400' && c <= '\u04FF';
        }

        /// <summary>
        /// The exact character is matched against the look-alike table first, which covers both
        /// cases. Failing that, its uppercase form in ValueOps.Culture is looked up in the phonetic
        /// table. A character in neither table is returned unchanged.
        /// </summary>
        private static char ToLatin(char c)
        {
            int i = LookAlikeCyrillic.IndexOf(c);
            if (i >= 0) return LookAlikeLatin[i];

            i = PhoneticCyrillic.IndexOf(char.ToUpper(c, ValueOps.Culture));
            return i < 0 ? c : PhoneticLatin[i];
        }
    }
}
