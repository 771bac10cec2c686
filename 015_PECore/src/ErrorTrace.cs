/*
 * The error log: errors.log in ApplicationData\ProjectEstimator, next to StartupTrace's
 * startup.log. Report writes an exception with the operation and the place it came from, Info
 * writes one line; both pass the entry to ErrorReported subscribers, and only a Report is
 * flagged for the user. A failure to write the log is swallowed, so logging never causes a new
 * error.
 */
using System;
using System.IO;
using System.Text;

namespace PECore
{
    /// <summary>
    /// Централният регистър на грешките.
    /// </summary>
    public static class ErrorTrace
    {
        private static readonly object writeLock = new object();

        /// <summary>Вдига се при всеки запис - от коя да е нишка.</summary>
        public static event Action<ErrorReport> ErrorReported;

        public static string LogPath
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ProjectEstimator");
                return Path.Combine(folder, "errors.log");
            }
        }

        /// <summary>Дали в лога има записи.</summary>
        public static bool HasEntries
        {
            get
            {
                try
                {
                    FileInfo info = new FileInfo(LogPath);
                    return info.Exists && info.Length > 0;
                }
                catch { return false; }
            }
        }

        /// <summary>Записва информативен ред.</summary>
        public static void Info(string message)
        {
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss}  {1}{2}", DateTime.Now, message, Environment.NewLine));
            Raise(new ErrorReport { Message = message, IsUserVisible = false });
        }

        /// <summary>Записва грешка заедно с операцията и мястото, от което идва.</summary>
        public static void Report(Exception exception, string operation = null, string callerMember = null, string callerFile = null)
        {
            StringBuilder entry = new StringBuilder();
            entry.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}  ГРЕШКА", DateTime.Now);
            if (!string.IsNullOrEmpty(operation)) entry.Append(" - ").Append(operation);
            if (!string.IsNullOrEmpty(callerMember) || !string.IsNullOrEmpty(callerFile))
                entry.AppendFormat(" ({0} в {1})", callerMember, callerFile);
            entry.AppendLine();
            entry.AppendLine(exception != null ? exception.ToString() : "(няма данни за грешката)");
            Write(entry.ToString());

            // The innermost message is the cause; a task's AggregateException only wraps it.
            string message = exception != null ? exception.GetBaseException().Message : "Неизвестна грешка.";
            if (!string.IsNullOrEmpty(operation)) message = operation + ": " + message;
            Raise(new ErrorReport { Message = message, IsUserVisible = true });
        }

        /// <summary>Съдържанието на лога или null, ако няма такъв.</summary>
        public static string ReadLog()
        {
            lock (writeLock)
            {
                string path = LogPath;
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        public static void ClearLog()
        {
            lock (writeLock)
            {
                string path = LogPath;
                if (File.Exists(path)) File.Delete(path);
            }
        }

        /// <summary>
        /// Дали грешката е заради файл, отворен в друга програма (sharing или lock violation).
        /// </summary>
        public static bool IsFileInUse(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is IOException)
                {
                    int code = current.HResult & 0xFFFF;
                    if (code == 32 || code == 33) return true;
                }
            }
            return false;
        }

        private static void Write(string text)
        {
            try
            {
                lock (writeLock)
                {
                    string path = LogPath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, text);
                }
            }
            catch
            {
                // Лог-ът не бива да предизвиква нова грешка
            }
        }

        private static void Raise(ErrorReport report)
        {
            var listener = ErrorReported;
            if (listener == null) return;
            try { listener(report); }
            catch { }
        }
    }
}
