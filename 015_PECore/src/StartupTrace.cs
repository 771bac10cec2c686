/*
 * Appends each startup step, with milliseconds since the class was first used, to startup.log in
 * ApplicationData\ProjectEstimator, and passes the message to any StepLogged subscribers. The
 * first step of each process removes an oversized log and writes a header line. Every failure is
 * swallowed, so logging can never stop startup.
 */
using System.IO;
using System.Diagnostics;

namespace PECore
{
    /// <summary>
    /// Записва стъпките по стартирането - точната, заради която срива,
    /// остава в log-a като последен ред.
    /// </summary>
    public static class StartupTrace
    {
        /// <summary>
        /// Started on the first touch of the class, so the times are relative to that moment.
        /// </summary>
        private static Stopwatch stopwatch = Stopwatch.StartNew();
        private static readonly object writeLock = new object();

        /// <summary>Допълнителен изход - напр. прозорецът на зареждането.</summary>
        public static event System.Action<string> StepLogged;

        /// <summary>Дали предстои първата стъпка за този процес</summary>
        private static bool isFirstStep = true;

        /// <summary>Лог не трябва да расте безкрайно - веднъж нараснал над 0.5 MB се изтрива</summary>
        private const long MaxLogSizeInBytes = 512L * 1024L;

        private static string LogPath
        {
            get
            {
                string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ProjectEstimator");
                return Path.Combine(folder, "startup.log");
            }
        }

        /// <summary>Записва една стъпка във файла заедно с изминалото време от старта</summary>
        public static void Step(string message)
        {
            try
            {
                // The lock keeps lines from different threads whole and makes sure the header is
                // written exactly once.
                lock (writeLock)
                {
                    string path = LogPath;
                    string folder = Path.GetDirectoryName(path);
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // При първата стъпка се добавя заглавен ред за стартирането,
                    // а прекалено големият лог се изтрива
                    if (isFirstStep)
                    {
                        // The size is checked only at the first step, so the log can grow past 512
                        // KB during a run and is deleted at the next start.
                        if (File.Exists(path) && new FileInfo(path).Length > MaxLogSizeInBytes)
                            File.Delete(path);

                        File.AppendAllText(path, string.Format("{0}=== Старт {1:yyyy-MM-dd HH:mm:ss} ==={0}",
                            System.Environment.NewLine, System.DateTime.Now));
                        isFirstStep = false;
                    }

                    // A step at 1234 ms is written as "   1,234 ms  message", with the separator
                    // depending on the culture.
                    File.AppendAllText(path, string.Format("{0,8:n0} ms  {1}{2}",
                        stopwatch.ElapsedMilliseconds, message, System.Environment.NewLine));
                }

                // Subscribers are called outside the lock; their exceptions are ignored, and they
                // are not called at all if the file write failed.
                var listener = StepLogged;
                if (listener != null)
                {
                    try { listener(message); }
                    catch { }
                }
            }
            catch
            {
                // Лог-ът не бива да развали стартирането, заради него
            }
        }
    }
}
