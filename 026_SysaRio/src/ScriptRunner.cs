/*
 * Runs a script program on the thread pool against a fresh table snapshot, and keeps only one run
 * current by using a version counter and a cancellation token. Data edits go through DataChanged,
 * which delays them into one RunNow call; value changes, button presses and program updates call
 * RunNow at once. Completion and progress callbacks are sent back through the given
 * SynchronizationContext. Results from runs that were replaced or cancelled are dropped. If data
 * changes while a button run is active, that change is remembered and starts one more delayed run
 * after the button run finishes.
 */
using System;
using System.Threading;

namespace SysaRio
{
    public sealed class ScriptRunner : IDisposable
    {
        /// <summary>
        /// Post uses this to deliver callbacks; when it is null, callbacks run inline on whichever
        /// thread finishes the work.
        /// </summary>
        private readonly SynchronizationContext _context;
        /// <summary>
        /// Called at the start of every run to get the tables the script reads; if the delegate is
        /// null, runs get null tables.
        /// </summary>
        private readonly Func<IScriptTables> _snapshot;
        /// <summary>
        /// _lock guards the version, running, button and timer fields. _progressLock guards only
        /// the pending progress report, so progress traffic does not block run bookkeeping.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _progressLock = new object();
        private ScriptProgram _program;
        private CancellationTokenSource _current;
        private System.Threading.Timer _debounce;
        /// <summary>
        /// Goes up by one for every run; a run whose captured number still equals _version is the
        /// latest.
        /// </summary>
        private int _version;
        private bool _disposed;
        /// <summary>
        /// Version of the run in progress, or 0 when idle; IsRunning reads it, Stop clears it, and
        /// progress checks compare against it.
        /// </summary>
        private int _runningVersion;
        private bool _runningButton;
        /// <summary>
        /// Set when the delay timer fires during a button run, so completion knows to schedule a
        /// follow-up run.
        /// </summary>
        private bool _dataChangedWhileButton;

        /// <summary>
        /// Latest progress waiting to be delivered; _progressPosted is true while a delivery is
        /// already queued.
        /// </summary>
        private ScriptProgressEventArgs _progress;
        private bool _progressPosted;

        public ScriptRunner(ScriptProgram program, Func<IScriptTables> snapshot, SynchronizationContext context)
        {
            _program = program;
            _snapshot = snapshot;
            _context = context;
            Session = new ScriptSession();
            Options = new ScriptRunOptions();
            // Edits that arrive within 300 ms of each other collapse into one run.
            DataChangeDelay = TimeSpan.FromMilliseconds(300.0);
        }

        // Без времеви лимит се ползват стандартните опции; програма с времеви
        // лимит задава срока си без ограничение на стъпките, а другите
        // ограничения не се променят.
        public ScriptRunOptions OptionsFor(ScriptProgram program)
        {
            // For example, TimeLimit 5 gives Timeout 5 s and MaxSteps long.MaxValue, with depth,
            // list and text limits copied from Options.
            int? limit = program == null || program.Header == null ? null : program.Header.TimeLimit;
            if (!limit.HasValue) return Options;
            return new ScriptRunOptions
            {
                Timeout = TimeSpan.FromSeconds(limit.Value),
                MaxSteps = long.MaxValue,
                MaxDepth = Options.MaxDepth,
                MaxListSize = Options.MaxListSize,
                MaxTextLength = Options.MaxTextLength
            };
        }

        public ScriptSession Session { get; private set; }
        public ScriptRunOptions Options { get; set; }
        public ScriptProgram Program { get { return _program; } }
        public ScriptRunResult LastResult { get; private set; }
        /// <summary>
        /// Read under the lock because the completion callback and Stop change _runningVersion.
        /// </summary>
        public bool IsRunning { get { lock (_lock) return _runningVersion != 0; } }
        public bool IsStandalone { get; set; }
        public bool WriteDenied { get; set; }
        public IScriptFiles Files { get; set; }
        public TimeSpan DataChangeDelay { get; set; }
        public event EventHandler<ScriptRunCompletedEventArgs> Completed;
        // Обвивката показва колелото при начало и го скрива при завършване или спиране.
        public event EventHandler Started;
        public event EventHandler<ScriptProgressEventArgs> ProgressChanged;
        public event EventHandler Stopped;

        /// <summary>
        /// Does nothing when idle. Clearing _runningVersion makes queued progress for the old run
        /// be discarded; _version is left as it is.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_runningVersion == 0) return;
                if (_current != null) _current.Cancel();
                _runningVersion = 0;
                _runningButton = false;
                _dataChangedWhileButton = false;
            }
            // Disarms any pending delay so an earlier edit cannot restart the script just after it
            // was stopped.
            StopDebounce();
            // Raised outside the lock so handlers can call back into the runner.
            var stopped = Stopped;
            if (stopped != null) stopped(this, EventArgs.Empty);
        }

        public void RunNow()
        {
            if (_disposed) return;
            StopDebounce();
            // The button key comes from Session.TakePressedButton and becomes the run's
            // PressedButton; a non-null key marks this as a button run.
            StartRun(_snapshot == null ? null : _snapshot(), Session.TakePressedButton());
        }

        public void SetValue(string key, object value)
        {
            // The value is stored before running so the new run sees it.
            Session.SetValue(key, value);
            RunNow();
        }

        public void PressButton(string key)
        {
            Session.PressButton(key);
            RunNow();
        }

        public void DataChanged()
        {
            if (_disposed) return;
            lock (_lock)
            {
                // One timer is created on first use and then re-armed. Each call moves the due
                // time to DataChangeDelay from now with no repeat, so a burst of edits gives a
                // single callback.
                if (_debounce == null)
                    _debounce = new System.Threading.Timer(OnDebounce, null, DataChangeDelay, System.Threading.Timeout.InfiniteTimeSpan);
                else
                    _debounce.Change(DataChangeDelay, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        public void UpdateProgram(ScriptProgram program)
        {
            UpdateProgram(program, false);
        }

        // При рестарт се предава keepSession = true и стойностите в сесията се запазват.
        public void UpdateProgram(ScriptProgram program, bool keepSession)
        {
            _program = program;
            if (!keepSession) Session.Reset();
            RunNow();
        }

        private void OnDebounce(object state)
        {
            // The timer callback runs on a pool thread; posting moves the button check and RunNow
            // onto the context.
            Post(() =>
            {
                lock (_lock)
                {
                    // Данни променени докато се изпълнява бутон: не се спира,
                    // съставя се актуализация и се пуска след него.
                    if (_runningVersion != 0 && _runningButton) { _dataChangedWhileButton = true; return; }
                }
                // Otherwise the pending edit replaces any non-button run, because StartRun cancels
                // the current token.
                RunNow();
            });
        }

        private void StopDebounce()
        {
            // Disarms the timer without disposing it, so DataChanged can re-arm the same timer.
            lock (_lock)
                if (_debounce != null) _debounce.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        private void StartRun(IScriptTables tables, string pressedButton)
        {
            int version;
            CancellationTokenSource token;
            lock (_lock)
            {
                // Cancelling the earlier token lets that run stop early; its result is also
                // ignored by the version checks.
                if (_current != null) _current.Cancel();
                token = new CancellationTokenSource();
                _current = token;
                // The worker and the progress lambda capture this number to detect that a newer
                // run has started.
                version = ++_version;
                _runningVersion = version;
                _runningButton = pressedButton != null;
                _dataChangedWhileButton = false;
            }

            // The program is read once, so the options and the interpreter call use the same
            // program even if UpdateProgram runs meanwhile.
            ScriptProgram program = _program;
            var environment = new ScriptEnvironment
            {
                Tables = tables,
                Session = Session,
                Options = OptionsFor(program),
                IsStandalone = IsStandalone,
                WriteDenied = WriteDenied,
                Files = Files,
                Cancellation = token.Token,
                PressedButton = pressedButton,
                Progress = (percent, text) => ReportProgress(version, percent, text)
            };

            // Started is raised on the calling thread before the work is queued.
            var started = Started;
            if (started != null) started(this, EventArgs.Empty);

            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                ScriptRunResult result = ScriptInterpreter.Run(program, environment);
                lock (_lock)
                {
                    // A result from a run that was replaced or cancelled is dropped here without
                    // touching state; the newer run owns _runningVersion.
                    if (_disposed || version != _version || result.WasCancelled) return;
                }

                Post(() =>
                {
                    bool rerun = false;
                    lock (_lock)
                    {
                        // Checked again on the context thread, because another run may have
                        // started between the worker finishing and this action running.
                        if (_disposed || version != _version) return;
                        _runningVersion = 0;
                        rerun = _runningButton && _dataChangedWhileButton;
                        _runningButton = false;
                        _dataChangedWhileButton = false;
                    }
                    LastResult = result;
                    var completed = Completed;
                    if (completed != null) completed(this, new ScriptRunCompletedEventArgs(result, version));
                    // A data edit seen during the button run restarts the delay, so the follow-up
                    // run starts DataChangeDelay later with fresh tables.
                    if (rerun) DataChanged();
                });
            });
        }

        // Последното отчитане се показва с не повече от 10 обновявания в секунда:
        // отчитанията се струпват и се изпраща само последното.
        private void ReportProgress(int version, double percent, string text)
        {
            // Every report overwrites _progress; only a report that arrives while no delivery is
            // queued schedules a new one.
            lock (_progressLock)
            {
                _progress = new ScriptProgressEventArgs(percent, text);
                if (_progressPosted) return;
                _progressPosted = true;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                // Waiting 100 ms before reading lets reports collapse; for example, 50 reports
                // within that window give one ProgressChanged carrying the last percent and text.
                System.Threading.Thread.Sleep(100);
                Post(() =>
                {
                    ScriptProgressEventArgs args;
                    lock (_progressLock)
                    {
                        args = _progress;
                        // Cleared when the value is read, so the next report schedules a fresh
                        // delivery.
                        _progressPosted = false;
                    }
                    lock (_lock)
                        if (_disposed || version != _runningVersion) return;
                    var handler = ProgressChanged;
                    if (handler != null && args != null) handler(this, args);
                });
            });
        }

        private void Post(Action action)
        {
            // With a context the action is queued asynchronously; without one it runs
            // synchronously on the current thread.
            if (_context != null)
                _context.Post(delegate { action(); }, null);
            else
                action();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Setting the flag stops RunNow, DataChanged and posted completions. The current
                // run is cancelled and the timer is released, but Stopped is not raised.
                _disposed = true;
                if (_current != null) _current.Cancel();
                if (_debounce != null) { _debounce.Dispose(); _debounce = null; }
            }
        }
    }
}
