/*
 * Autosaves the open document and finds the copies that earlier sessions left behind. Each service
 * is one session with a folder of its own under AutoSave in the application data folder. Start
 * writes the source's content there every two minutes, on the thread that called Start, and puts
 * a RecoveryModel beside the copy. The copy is deleted when the source reports it obsolete and
 * when the program ends normally, so a session folder that is still there belonged to a program
 * that did not end normally. FindRecoverableSessions lists those, newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PECore;
using PESettings;

[assembly: InternalsVisibleTo("ProjectEstimator.Tests")]

namespace PEFiles
{
    public class AutoSaveService
    {
        private const string RecoveryFileName = "recovery.xml";
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(2);

        private readonly IAutoSaveSource _source;
        private readonly string _sessionDirectory;
        private SynchronizationContext _context;
        private Timer _timer;

        public AutoSaveService(IAutoSaveSource source)
        {
            _source = source;
            // The start time in the name keeps the folders in order; the GUID part keeps two
            // sessions started in the same second apart.
            _sessionDirectory = Path.Combine(autoSaveDirectory, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N"));
            _source.AutoSaveObsolete += (sender, e) => deleteSession(_sessionDirectory);
        }

        private static string autoSaveDirectory
        {
            get { return Path.Combine(Settings.ApplicationDataPath, "AutoSave"); }
        }

        /// <summary>
        /// The timer ticks on a pool thread; each write is posted back to the context of the
        /// caller (the UI thread), so the live model is never read while it is being edited.
        /// </summary>
        public void Start()
        {
            if (_timer != null)
                return;

            _context = SynchronizationContext.Current;
            _timer = new Timer(state =>
            {
                if (_context != null)
                    _context.Post(ignored => saveNow(), null);
                else
                    saveNow();
            }, null, Interval, Interval);
        }

        /// <summary>
        /// Writes the source's content, when it has any, first to a temporary file and then over the
        /// session's copy, so a failure midway keeps the previous copy. A failure is only logged: the
        /// next tick tries again.
        /// </summary>
        internal void saveNow()
        {
            try
            {
                var content = _source.GetAutoSaveContent();
                if (content == null)
                    return;

                Directory.CreateDirectory(_sessionDirectory);

                var path = Path.Combine(_sessionDirectory, "autosave." + content.Kind);
                var tempPath = path + ".tmp";

                if (content.Bytes != null)
                    File.WriteAllBytes(tempPath, content.Bytes);
                else
                    content.Write(tempPath);

                File.Move(tempPath, path, true);

                // A copy of another kind belongs to a document that is no longer the active one.
                foreach (var file in Directory.GetFiles(_sessionDirectory, "autosave.*"))
                    if (file != path)
                        File.Delete(file);

                XMLSerializingService.SerializeObject(new RecoveryModel
                {
                    AutoSavePath = path,
                    Kind = content.Kind,
                    OriginalPath = content.OriginalPath ?? string.Empty,
                    Title = content.Title,
                    SavedAt = DateTime.Now
                }, Path.Combine(_sessionDirectory, RecoveryFileName));
            }
            catch (Exception exception)
            {
                ErrorTrace.Info("Автоматичен запис: не успя - " + exception.Message);
            }
        }

        /// <summary>
        /// Every session folder but this one that holds a description and the copy it names. The
        /// copy is looked up in the folder where the description was found.
        /// </summary>
        public List<RecoveryModel> FindRecoverableSessions()
        {
            var sessions = new List<RecoveryModel>();

            if (!Directory.Exists(autoSaveDirectory))
                return sessions;

            foreach (var directory in Directory.GetDirectories(autoSaveDirectory))
            {
                var recoveryPath = Path.Combine(directory, RecoveryFileName);
                if (string.Equals(directory, _sessionDirectory, StringComparison.OrdinalIgnoreCase) || !File.Exists(recoveryPath))
                    continue;

                var recovery = XMLSerializingService.DeSerializeObject<RecoveryModel>(recoveryPath);
                if (recovery == null)
                    continue;

                recovery.AutoSavePath = Path.Combine(directory, Path.GetFileName(recovery.AutoSavePath ?? string.Empty));
                if (File.Exists(recovery.AutoSavePath))
                    sessions.Add(recovery);
            }

            return sessions.OrderByDescending(recovery => recovery.SavedAt).ToList();
        }

        public void DiscardRecovery(RecoveryModel recovery)
        {
            if (recovery != null && !string.IsNullOrEmpty(recovery.AutoSavePath))
                deleteSession(Path.GetDirectoryName(recovery.AutoSavePath));
        }

        /// <summary>
        /// On a normal exit: no more writes, and this session leaves nothing to recover.
        /// </summary>
        public void CleanupCurrentSession()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            deleteSession(_sessionDirectory);
        }

        private static void deleteSession(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }
            catch (Exception exception)
            {
                ErrorTrace.Info("Автоматичен запис: папката не можа да се изтрие - " + directory + ": " + exception.Message);
            }
        }
    }
}
