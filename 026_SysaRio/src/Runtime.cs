/*
 * Support types that a script run shares with the host program: run limits, a thread-safe session
 * that outlives single runs, and a result object whose request lists collect the rows, value
 * changes, schedule starts, exports, views and file conversions a script asks for.
 * ScriptEnvironment bundles the options, session, cancellation and host callbacks that a run
 * receives, and ScriptEvaluator wraps the interpreter for single expressions. ScriptPaths works on
 * path text for the script functions and lists files for a mask. FileConversions turns a source, a
 * target and an optional export kind into a validated FileConversionRequest, or into a user-facing
 * error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SysaRio {
  // Run limits, so that an accidental infinite loop stops instead of hanging the program.
  public sealed class ScriptRunOptions {

    /// <summary>
    /// Default limits: 5,000,000 steps, 3 seconds, nesting depth 200, lists of up to 1,000,000
    /// items and text of up to 10,000,000 characters; every value can be replaced after
    /// construction.
    /// </summary>
    public ScriptRunOptions() {
      MaxSteps = 5000000;
      Timeout = TimeSpan.FromSeconds(3);
      MaxDepth = 200;
      MaxListSize = 1000000;
      MaxTextLength = 10 * 1000 * 1000;
    }

    public long MaxSteps { get; set; }
    public TimeSpan Timeout { get; set; }
    public int MaxDepth { get; set; }
    public int MaxListSize { get; set; }
    public int MaxTextLength { get; set; }
  }

  // Memory that survives between runs of a script. It is kept by the owner, not by the script.
  // Thread-safe.
  public sealed class ScriptSession {

    /// <summary>
    /// One lock guards all three fields below, so every member takes it, including the read-only
    /// ones.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Ordinal keys: "Total" and "total" are two separate entries.
    /// </summary>
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);
    private ScriptRecord _memory = new ScriptRecord();
    private string _pressedButton;

    /// <summary>
    /// Returns the record reference under the lock; Reset swaps in a new record, so a reference
    /// taken before Reset keeps pointing at the discarded one.
    /// </summary>
    public ScriptRecord Memory {
      get { lock (_lock) return _memory; }
    }

    public bool TryGetValue(string key, out object value) {
      lock (_lock) return _values.TryGetValue(key, out value);
    }

    /// <summary>
    /// Overwrites an existing key; a null key makes the dictionary throw ArgumentNullException.
    /// </summary>
    public void SetValue(string key, object value) {
      lock (_lock) _values[key] = value;
    }

    /// <summary>
    /// Only the latest press is kept: pressing "A" then "B" before a take leaves just "B".
    /// </summary>
    public void PressButton(string key) {
      lock (_lock) _pressedButton = key;
    }

    // Takes the last pressed button (and forgets it).
    public string TakePressedButton() {
      // Reading and clearing happen under the same lock, so of two concurrent takers only one gets
      // the key and the other gets null.
      lock (_lock) {
        string key = _pressedButton;
        _pressedButton = null;
        return key;
      }
    }

    /// <summary>
    /// All three fields are cleared in one locked block, so no reader sees a half-reset session.
    /// </summary>
    public void Reset() {
      lock (_lock) {
        _values.Clear();
        _memory = new ScriptRecord();
        _pressedButton = null;
      }
    }
  }

  /// <summary>
  /// Only Options and Session get defaults; the other reference properties stay null until the
  /// owner sets them, and Cancellation defaults to a token that is never cancelled.
  /// </summary>
  public sealed class ScriptEnvironment {

    public ScriptEnvironment() {
      Options = new ScriptRunOptions();
      Session = new ScriptSession();
    }

    public IScriptTables Tables { get; set; }

    // Memory kept between runs.
    public ScriptSession Session { get; set; }
    public ScriptRunOptions Options { get; set; }

    public bool IsStandalone { get; set; }
    public bool WriteDenied { get; set; }

    public IScriptFiles Files { get; set; }

    // progress(percent, text)
    public Action<double, string> Progress { get; set; }
    public CancellationToken Cancellation { get; set; }

    public string PressedButton { get; set; }

    // The current date and time. Injectable so the tests get a stable value.
    public Func<DateTime> Today { get; set; }

    public IEstimateRowResolver RowResolver { get; set; }

    public Func<ScriptRecord, bool> RowFilter { get; set; }

    public ICollection<ScriptRecord> CapturedRows { get; set; }
  }

  // ADDROW - one row to add to the current estimate.
  public sealed class EstimateRowRequest {

    public string Code { get; set; }
    public string Name { get; set; }
    public string Unit { get; set; }
    public double Quantity { get; set; }
    public string Note { get; set; }
    public int Line { get; set; }
  }

  // Start a part of the schedule on a given day.
  public sealed class ScheduleStartRequest {

    public object Source { get; set; }
    public string Number { get; set; }
    public double Day { get; set; }
    public int Line { get; set; }
  }

  // A change of one row's quantity, price or norm in the estimate.
  public sealed class EstimateChangeRequest {

    public object Source { get; set; }
    public object Item { get; set; }
    public string Table { get; set; }
    public string Field { get; set; }
    public double Value { get; set; }
    public double OldValue { get; set; }
    public string Label { get; set; }
    public int Line { get; set; }

    // The table names.
    public const string ResourcesTable = "РЕСУРСИ";
    /// <summary>
    /// FieldsOf compares table names with ==, so they must match these constants exactly, letter
    /// case included.
    /// </summary>
    public const string RowsTable = "РЕДОВЕ";
    public const string SelectedTable = "ИЗБРАНО";

    // The fields that may be changed per table: a resource row carries the price, the norm and
    // the coefficient; the rows of the estimate carry the quantity.
    public static IList<string> FieldsOf(string table) {
      // The shared static arrays are returned as IList; Add on them throws NotSupportedException,
      // and writing an element would change the list for every caller, so callers treat the result
      // as read-only.
      if (table == ResourcesTable) return ResourceFields;
      if (table == RowsTable || table == SelectedTable) return RowFields;
      // A null or unknown table gets a new empty array, never null.
      return new string[0];
    }

    private static readonly string[] ResourceFields = { "ЦЕНА", "НОРМА", "К" };
    private static readonly string[] RowFields = { "КОЛИЧЕСТВО" };
  }

  // EXPORT - export a table or a workbook to a file.
  public sealed class ExportRequest {

    public UiTable Table { get; set; }

    public ScriptWorkbook Workbook { get; set; }

    public string FileName { get; set; }
  }

  // SHOW - display something in a window.
  public sealed class ShowRequest {

    public object Source { get; set; }
    public string Table { get; set; }
  }

  public sealed class ScriptRunResult {

    /// <summary>
    /// Every list is created here and their setters are private, so none is ever null; HasActions
    /// and the callers' Add calls rely on that.
    /// </summary>
    public ScriptRunResult() {
      Root = new UiRoot();
      Log = new List<string>();
      AddedRows = new List<EstimateRowRequest>();
      Exports = new List<ExportRequest>();
      ShowRequests = new List<ShowRequest>();
      Conversions = new List<FileConversionRequest>();
      ScheduleStarts = new List<ScheduleStartRequest>();
      EstimateChanges = new List<EstimateChangeRequest>();
    }

    public UiRoot Root { get; private set; }
    public ScriptDiagnostic Error { get; set; }
    public bool WasStopped { get; set; }
    public bool WasCancelled { get; set; }
    public List<string> Log { get; private set; }
    public long Steps { get; set; }
    public TimeSpan Elapsed { get; set; }

    public bool ButtonPressed { get; set; }

    // Globals that were assigned during the run.
    internal Dictionary<string, object> Globals { get; set; }

    // Rows asked for with ADDROW.
    public List<EstimateRowRequest> AddedRows { get; private set; }

    public List<ExportRequest> Exports { get; private set; }
    public List<ShowRequest> ShowRequests { get; private set; }

    // Format conversions asked for with CONVERT.
    public List<FileConversionRequest> Conversions { get; private set; }

    public List<ScheduleStartRequest> ScheduleStarts { get; private set; }

    public List<EstimateChangeRequest> EstimateChanges { get; private set; }

    /// <summary>
    /// Counts only the six request lists; a run that only wrote to Log, set Error or assigned
    /// globals reports false.
    /// </summary>
    public bool HasActions {
      get {
        return AddedRows.Count > 0 || Exports.Count > 0 || ShowRequests.Count > 0
          || Conversions.Count > 0 || ScheduleStarts.Count > 0 || EstimateChanges.Count > 0;
      }
    }
  }

  // Evaluates an expression with no rows behind it.
  public sealed class ScriptEvaluator {

    private readonly ScriptInterpreter _interpreter;

    /// <summary>
    /// A null environment is replaced by a default one; the interpreter is built once and reused by
    /// every Evaluate call.
    /// </summary>
    public ScriptEvaluator(ScriptEnvironment environment) {
      Environment = environment ?? new ScriptEnvironment();
      _interpreter = ScriptInterpreter.ForExpressions(Environment);
    }

    public ScriptEnvironment Environment { get; private set; }

    /// <summary>
    /// Passes a null row, so the expression is evaluated with no record behind it.
    /// </summary>
    public object Evaluate(Expr expr) {
      return _interpreter.EvaluateExpression(expr, null);
    }

    // Evaluates with one record behind.
    public object EvaluateInRow(Expr expr, ScriptRecord row) {
      return _interpreter.EvaluateExpression(expr, row);
    }
  }

  // A failure whose text is shown to the user as it is.
  public sealed class ScriptFileException : Exception {

    public ScriptFileException(string message)
      : base(message) {
    }
  }

  // File paths: plain text, either / or \, no trailing slash.
  public static class ScriptPaths {

    public const int MaxFiles = 10000;
    public const string ProgramDatabaseExtension = ".cdb";

    private static readonly StringComparer PathOrder = StringComparer.Create(ValueOps.Culture, true);

    /// <summary>
    /// The later of either separator, or -1 when neither occurs; for "C:\a/b.txt" it returns 4.
    /// </summary>
    private static int LastSeparator(string path) {
      return Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/'));
    }

    /// <summary>
    /// Every public helper starts from this, so null behaves like "" and surrounding spaces are
    /// ignored.
    /// </summary>
    private static string Clean(string path) {
      return (path ?? string.Empty).Trim();
    }

    // FILENAME - the name without the folder; empty for «».
    public static string FileName(string path) {
      path = Clean(path);
      return path.Substring(LastSeparator(path) + 1);
    }

    // EXTENSION - with the dot, lower case; empty when there is none.
    public static string Extension(string path) {
      string name = FileName(path);
      int dot = name.LastIndexOf('.');
      // dot <= 0 rejects names that start with the dot (".cdb" gives ""), and the upper bound
      // rejects a trailing dot ("a." gives ""); "Report.PE7" gives ".pe7".
      if (dot <= 0 || dot >= name.Length - 1) return string.Empty;
      return name.Substring(dot).ToLowerInvariant();
    }

    // FILENAMENOEXTENSION - the name without the folder and without the extension.
    public static string FileNameWithoutExtension(string path) {
      string name = FileName(path);
      int dot = name.LastIndexOf('.');
      // Uses the same dot rules as Extension, so ".cdb" and "a." come back whole and "a.b.c" gives
      // "a.b".
      return dot > 0 && dot < name.Length - 1 ? name.Substring(0, dot) : name;
    }

    // FOLDER - without a trailing slash; empty when there is none, the root when the file is
    // right under it.
    public static string Folder(string path) {
      // Examples: "C:\x.pe7" gives "C:\", "/x" gives "/", "\\srv\share\f" gives "\\srv\share", and
      // "a.txt" gives "".
      path = Clean(path);
      int i = LastSeparator(path);
      if (i < 0) return string.Empty;
      if (i == 2 && path[1] == ':') return path.Substring(0, 3);
      if (i == 0) return path.Substring(0, 1);
      return path.Substring(0, i);
    }

    // CHANGEEXTENSION - the dot is added when missing; «» takes the extension away.
    public static string ChangeExtension(string path, string extension) {
      // The extension is trimmed and given a leading dot but is not lower-cased; passing ""
      // removes the current extension.
      path = Clean(path);
      extension = Clean(extension);
      if (extension.Length > 0 && extension[0] != '.') extension = "." + extension;
      string name = FileName(path);
      int dot = name.LastIndexOf('.');
      // Cuts the name's dot-and-extension off the full path: "C:\d\a.pe5" with ".pe7" drops the 4
      // characters ".pe5" and gives "C:\d\a.pe7"; a name that starts with its only dot (dot 0)
      // keeps the whole path and gets the new extension appended.
      string stem = dot > 0 ? path.Substring(0, path.Length - (name.Length - dot)) : path;
      return stem + extension;
    }

    // Full - with a drive (C:\), a network root (\\server\share) or a leading slash.
    public static bool IsRooted(string path) {
      // "C:\x" and "/x" count as rooted; "C:x" and "a\b" do not.
      path = Clean(path);
      return HasDrive(path) || path.StartsWith(@"\\", StringComparison.Ordinal)
        || path.StartsWith("/", StringComparison.Ordinal);
    }

    private static bool HasDrive(string path) {
      // A drive needs a letter, a colon and a separator in the first three characters.
      return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
    }

    // COMBINE - empty parts skipped; an absolute path behind the folder replaces it.
    public static string Combine(IList<string> parts) {
      // The first non-empty part is taken as it is, and a later part with a drive or a \\ root
      // replaces everything before it; a part starting with a single slash is appended instead:
      // ["C:\data\", "\sub", "f.pe7"] gives "C:\data\sub\f.pe7".
      string result = string.Empty;
      foreach (string p in parts) {
        string part = Clean(p);
        if (part.Length == 0) continue;
        if (result.Length == 0 || HasDrive(part) || part.StartsWith(@"\\", StringComparison.Ordinal)) {
          result = part;
        } else {
          // '/' is used only when the result so far has '/' and no '\': ["/home", "x"] gives
          // "/home/x".
          char separator = result.IndexOf('\\') < 0 && result.IndexOf('/') >= 0 ? '/' : '\\';
          result = result.TrimEnd('\\', '/') + separator + part.TrimStart('\\', '/');
        }
      }
      return result;
    }

    /// <summary>
    /// Both paths are reduced by Key and compared ignoring case, so "C:/A/" and "c:\a" count as the
    /// same.
    /// </summary>
    public static bool Same(string first, string second) {
      return string.Equals(Key(first), Key(second), StringComparison.OrdinalIgnoreCase);
    }

    private static string Key(string path) {
      return Clean(path).Replace('/', '\\').TrimEnd('\\');
    }

    // TYPE - the kind of the file, or unknown.
    public static ScriptFileKind KindOf(string path) {
      // Extension lower-cases its result, so ".PE7" also maps to Estimate;
      // ProgramDatabaseExtension is not listed here and gives Unknown.
      switch (Extension(path)) {
        case ".pe7":
        case ".pe5":
        case ".pe4":
        case ".efo":
          return ScriptFileKind.Estimate;
        case ".peq":
          return ScriptFileKind.Quantities;
        case ".pegantt":
          return ScriptFileKind.Schedule;
        case ".xdb":
          return ScriptFileKind.Database;
        case ".xlsx":
          return ScriptFileKind.Excel;
        default:
          return ScriptFileKind.Unknown;
      }
    }

    // «*.pe7;*.peq» or a mask such as «II.*» / «100?»: separators - ; , or |, a part with no
    // star, no question mark and no dot after its first character becomes «*.type».
    // No parts means all files.
    public static IList<string> Patterns(string pattern) {
      // Example: "pe7; .peq, II.*|100?" gives "*.pe7", "*.peq", "II.*" and "100?"; "a.b" is kept
      // as it is because its dot is past the first character; null, "" or only separators give
      // "*".
      List<string> result = new List<string>();
      foreach (string part in (pattern ?? string.Empty).Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)) {
        string p = part.Trim();
        if (p.Length == 0) continue;
        if (p.IndexOf('*') < 0 && p.IndexOf('?') < 0 && p.IndexOf('.') <= 0) p = "*." + p.TrimStart('.');
        result.Add(p);
      }
      if (result.Count == 0) result.Add("*");
      return result;
    }

    // «?» is one character, «*» is any number; the comparison ignores letter case.
    public static bool Matches(string name, string pattern) {
      return Matches(name ?? string.Empty, 0, pattern ?? string.Empty, 0);
    }

    /// <summary>
    /// Walks the pattern while advancing n through the name; at a star it skips repeated stars, a
    /// trailing star matches the rest, otherwise it retries the remaining pattern at every later
    /// position of the name.
    /// </summary>
    private static bool Matches(string name, int n, string pattern, int p) {
      for (; p < pattern.Length; p++) {
        char c = pattern[p];
        if (c == '*') {
          while (p < pattern.Length && pattern[p] == '*') p++;
          if (p == pattern.Length) return true;
          for (int i = n; i <= name.Length; i++) {
            if (Matches(name, i, pattern, p)) return true;
          }
          return false;
        }
        if (n >= name.Length) return false;
        // Case is folded with ToUpperInvariant on both sides: "II.*" matches "ii.pe7".
        if (c != '?' && char.ToUpperInvariant(c) != char.ToUpperInvariant(name[n])) return false;
        n++;
      }
      // The whole pattern is used up, so the name must be too: "100?" matches "1005" but not
      // "10050".
      return n == name.Length;
    }

    // The files of a folder that match the masks - in alphabetical order, at most MaxFiles.
    // Office lock files (~$) and hidden or system files are skipped.
    public static IList<string> ListFiles(string folder, string pattern, bool subfolders, CancellationToken cancellation) {
      // Folders are walked depth-first with an explicit stack. Read failures on the starting
      // folder become ScriptFileException with a message for the user, while the same failures on
      // subfolders only skip that folder. Cancellation is checked once per folder.
      folder = Clean(folder);
      if (folder.Length == 0) throw new ScriptFileException("папката не е избрана");
      if (!Directory.Exists(folder)) throw new ScriptFileException(string.Format("папката „{0}“ не съществува", folder));
      IList<string> masks = Patterns(pattern);
      List<string> result = new List<string>();
      Stack<string> pending = new Stack<string>();
      pending.Push(folder);
      while (pending.Count > 0) {
        cancellation.ThrowIfCancellationRequested();
        string current = pending.Pop();
        string[] entries;
        try {
          entries = Directory.GetFiles(current);
        } catch (UnauthorizedAccessException) {
          if (current == folder) throw new ScriptFileException(string.Format("няма достъп до папката „{0}“", folder));
          continue;
        } catch (IOException) {
          if (current == folder) throw new ScriptFileException(string.Format("папката „{0}“ не може да се прочете", folder));
          continue;
        }
        foreach (string path in entries) {
          string name = FileName(path);
          if (name.StartsWith("~$", StringComparison.Ordinal)) continue;
          // Masks are tested against the bare file name, not the full path.
          if (!masks.Any(delegate(string mask) { return Matches(name, mask); })) continue;
          try {
            FileAttributes attributes = File.GetAttributes(path);
            // A file whose attributes cannot be read is skipped like a hidden or system file.
            if ((attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0) continue;
          } catch (IOException) {
            continue;
          } catch (UnauthorizedAccessException) {
            continue;
          }
          // The limit counts only files that passed every filter; the check runs before adding, so
          // exactly MaxFiles files are accepted and the next one throws instead of cutting the
          // list short.
          if (result.Count >= MaxFiles)
            throw new ScriptFileException(string.Format("в „{0}“ има повече от {1} файла по шаблона - стеснете шаблона или папката", folder, MaxFiles.ToString("N0", ValueOps.Culture)));
          result.Add(path);
        }
        if (subfolders) {
          try {
            // Hidden, system and reparse-point folders are not pushed, so links and junctions are
            // not followed. One failure while listing subfolders leaves out the remaining
            // subfolders of that folder.
            foreach (string folderPath in Directory.GetDirectories(current)) {
              FileAttributes attributes = File.GetAttributes(folderPath);
              if ((attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) == 0) pending.Push(folderPath);
            }
          } catch (UnauthorizedAccessException) {
          } catch (IOException) {
          }
        }
      }
      // The final sort is case-insensitive with the ValueOps culture over the full paths, so the
      // order does not depend on the traversal order.
      result.Sort(PathOrder);
      return result;
    }

  }

  // CONVERT - a request to convert a file into another format.
  public sealed class FileConversionRequest {

    /// <summary>
    /// Sheets is created here and has a private setter, so it is never null.
    /// </summary>
    public FileConversionRequest() {
      Sheets = new List<string>();
    }

    public string Source { get; set; }
    public string Target { get; set; }
    public FileConversionOperation Operation { get; set; }

    // The Excel workbook is made up of these export kinds, in their order.
    public List<string> Sheets { get; private set; }

    public string Description { get; set; }
    public int Line { get; set; }
  }

  public sealed class FileConversionOutcome {
    public string Summary { get; set; }
    public string BackupPath { get; set; }
  }

  public static class FileConversions {

    /// <summary>
    /// Text for users listing every allowed conversion; the error messages of Create append it.
    /// </summary>
    public const string Overview = "сметка (.pe7, .pe5, .pe4, .efo) → .pe7, .pe5, .xlsx (КАТО „КСС“, „КС“, „АНАЛИЗИ“…), .peq или .pegantt; количества (.peq) → .pe7, .pe5 или .xlsx (КС); КС в Excel (.xlsx) → .pe7 или .pe5";

    // The workbook export kinds and their titles.
    public static readonly IList<KeyValuePair<string, string>> ExcelSheets = new List<KeyValuePair<string, string>> {
      new KeyValuePair<string, string>("КСС", "Количествено-стойностна сметка"),
      new KeyValuePair<string, string>("КС", "Количествена сметка"),
      new KeyValuePair<string, string>("АНАЛИЗИ", "Анализни цени"),
      new KeyValuePair<string, string>("АНАЛИЗИ С ФОРМУЛИ", "Анализни цени с формули"),
      new KeyValuePair<string, string>("АНАЛИЗИ СЪКРАТЕНО", "Анализни цени (съкратен формат)")
    };

    /// <summary>
    /// Returns a filled request with error null, or null with error set. The checks run in this
    /// order: both paths present, both rooted, not the same file, a convertible source kind, the
    /// export kind only when one side is Excel, and then the table of targets allowed for each
    /// source kind.
    /// </summary>
    public static FileConversionRequest Create(string source, string target, string kind, out string error) {
      error = null;
      source = (source ?? string.Empty).Trim();
      target = (target ?? string.Empty).Trim();
      kind = Normalize(kind);
      if (source.Length == 0) {
        error = "липсва файлът за преобразуване";
        return null;
      }
      if (target.Length == 0) {
        error = "липсва целта (пълният път на новия файл)";
        return null;
      }
      if (!ScriptPaths.IsRooted(source) || !ScriptPaths.IsRooted(target)) {
        // Names the source when it is not rooted, otherwise the target, so only one path is
        // reported when both fail.
        error = string.Format("пътят трябва да е пълен (с диска или мрежовата папка): „{0}“", ScriptPaths.IsRooted(source) ? target : source);
        return null;
      }
      if (ScriptPaths.Same(source, target)) {
        error = string.Format("целта е самият файл „{0}“ - сменете разширението или папката", ScriptPaths.FileName(source));
        return null;
      }
      string sourceExt = ScriptPaths.Extension(source);
      string targetExt = ScriptPaths.Extension(target);
      ScriptFileKind sourceKind = ScriptPaths.KindOf(source);
      ScriptFileKind targetKind = ScriptPaths.KindOf(target);
      FileConversionRequest request = new FileConversionRequest { Source = source, Target = target };
      // Schedule, Database and Unknown sources are rejected here, before the target is looked at.
      if (sourceKind != ScriptFileKind.Estimate && sourceKind != ScriptFileKind.Quantities && sourceKind != ScriptFileKind.Excel) {
        error = string.Format("„{0}“ не се преобразува ({1}) - възможно е: {2}", ScriptPaths.FileName(source), Shown(sourceExt), Overview);
        return null;
      }
      // A kind with an Excel source still passes this check; the Excel branch below then accepts
      // only "КС".
      if (kind.Length > 0 && targetKind != ScriptFileKind.Excel && sourceKind != ScriptFileKind.Excel) {
        error = string.Format("КАТО „{0}“ е за Excel (.xlsx) - целта е {1}", kind, Shown(targetExt));
        return null;
      }
      switch (sourceKind) {
        case ScriptFileKind.Estimate:
          if (targetExt == ".pe7" || targetExt == ".pe5") {
            // .pe4 to .pe7 is allowed, but .pe7 to .pe7 is rejected, even into another folder.
            if (sourceExt == targetExt) {
              error = string.Format("„{0}“ вече е {1} - целта е в друг формат (.pe7 или .pe5)", ScriptPaths.FileName(source), targetExt);
              return null;
            }
            request.Operation = FileConversionOperation.EstimateFormat;
            request.Description = targetExt == ".pe5"
              ? "сметка " + sourceExt + " → .pe5 (старият формат: без актовете, графика и вариантите)"
              : "сметка " + sourceExt + " → .pe7";
            return request;
          }
          if (targetKind == ScriptFileKind.Excel) {
            if (kind.Length == 0) {
              error = "за Excel кажете какво: КАТО „КСС“, „КС“, „АНАЛИЗИ“, „АНАЛИЗИ С ФОРМУЛИ“ или „АНАЛИЗИ СЪКРАТЕНО“ (няколко - с „;“)";
              return null;
            }
            // kind was already normalized, so multi-word kinds keep single spaces and are not
            // split; each piece is normalized again to drop spaces around the separators.
            // Duplicates are dropped and the first-seen order is kept: "кс; ксс + кс" gives Sheets
            // ["КС", "КСС"].
            foreach (string word0 in kind.Split(new[] { ';', ',', '+' }, StringSplitOptions.RemoveEmptyEntries)) {
              string word = Normalize(word0);
              if (!ExcelSheets.Any(delegate(KeyValuePair<string, string> x) { return x.Key == word; })) {
                error = string.Format("„{0}“ - няма такъв износ; има „КСС“, „КС“, „АНАЛИЗИ“, „АНАЛИЗИ С ФОРМУЛИ“ и „АНАЛИЗИ СЪКРАТЕНО“", word0.Trim());
                return null;
              }
              if (!request.Sheets.Contains(word)) request.Sheets.Add(word);
            }
            request.Operation = FileConversionOperation.EstimateExcel;
            request.Description = "сметка " + sourceExt + " → Excel: " + string.Join(", ", request.Sheets);
            return request;
          }
          if (targetKind == ScriptFileKind.Quantities) {
            request.Operation = FileConversionOperation.EstimateQuantities;
            request.Description = "сметка " + sourceExt + " → количества (.peq) със структурата ѝ";
            return request;
          }
          if (targetKind == ScriptFileKind.Schedule) {
            request.Operation = FileConversionOperation.EstimateSchedule;
            request.Description = "сметка " + sourceExt + " → график (.pegantt)";
            return request;
          }
          // Other targets of an estimate, such as .xdb, fall through to the general error at the
          // end.
          break;
        case ScriptFileKind.Quantities:
          if (targetExt == ".pe7" || targetExt == ".pe5") {
            request.Operation = FileConversionOperation.QuantitiesEstimate;
            request.Description = "проектосметка (.peq) → сметка " + targetExt + " (позициите без анализи)";
            return request;
          }
          if (targetKind == ScriptFileKind.Excel) {
            // A .peq source to Excel accepts an empty kind or "КС" and always produces the single
            // sheet "КС".
            if (kind.Length > 0 && kind != "КС") {
              error = string.Format("от количества (.peq) в Excel е само „КС“ - количествената сметка, а не „{0}“", kind);
              return null;
            }
            request.Operation = FileConversionOperation.QuantitiesExcel;
            request.Sheets.Add("КС");
            request.Description = "проектосметка (.peq) → Excel: КС";
            return request;
          }
          break;
        case ScriptFileKind.Excel:
          // The kind is checked before the target, so a wrong kind is reported even when the
          // target would also be rejected.
          if (kind.Length > 0 && kind != "КС") {
            error = string.Format("от Excel се чете само КС - КАТО „КС“, а не „{0}“", kind);
            return null;
          }
          // An Excel source only becomes .pe7 or .pe5; any other target falls through to the
          // general error.
          if (targetExt == ".pe7" || targetExt == ".pe5") {
            request.Operation = FileConversionOperation.ExcelEstimate;
            request.Description = "КС от Excel → сметка " + targetExt + " (позициите без анализи)";
            return request;
          }
          break;
      }
      error = string.Format("от {0} не става {1} - възможно е: {2}", Shown(sourceExt), Shown(targetExt), Overview);
      return null;
    }

    /// <summary>
    /// A missing extension is reported as a file without an extension instead of empty quotes.
    /// </summary>
    private static string Shown(string extension) {
      return extension.Length > 0 ? "„" + extension + "“" : "файл без разширение";
    }

    // The export kind in capitals, with single spaces between its words.
    private static string Normalize(string kind) {
      // Splits only on spaces and tabs and upper-cases with the ValueOps culture: "  анализи   с
      // формули " gives "АНАЛИЗИ С ФОРМУЛИ".
      if (string.IsNullOrWhiteSpace(kind)) return string.Empty;
      StringBuilder result = new StringBuilder();
      foreach (string part in kind.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
        if (result.Length > 0) result.Append(' ');
        result.Append(part.ToUpper(ValueOps.Culture));
      }
      return result.ToString();
    }

    /// <summary>
    /// The key must match exactly, so pass a normalized kind; an unknown word is returned as its
    /// own title.
    /// </summary>
    public static string SheetTitle(string word) {
      foreach (KeyValuePair<string, string> pair in ExcelSheets) {
        if (pair.Key == word) return pair.Value;
      }
      return word;
    }
  }

  public sealed class ScriptProgressEventArgs : EventArgs {

    /// <summary>
    /// A null text is stored as "", so Text is never null.
    /// </summary>
    public ScriptProgressEventArgs(double percent, string text) {
      Percent = percent;
      Text = text ?? string.Empty;
    }

    public double Percent { get; private set; }

    public string Text { get; private set; }
  }

  public sealed class ScriptRunCompletedEventArgs : EventArgs {

    public ScriptRunCompletedEventArgs(ScriptRunResult result, int version) {
      Result = result;
      Version = version;
    }

    public ScriptRunResult Result { get; private set; }
    public int Version { get; private set; }
  }

}
