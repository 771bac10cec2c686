/*
 * Writes timing, sampling and stall diagnostics to perf.log in ApplicationData\ProjectEstimator,
 * but only when perf.on exists in that folder; otherwise every public entry point returns null or
 * does nothing. Measure and MeasureIfSlow return Scope objects that time a block and nest through
 * the shared depth counter. Sample and StartWatchdog suspend the UI thread repeatedly to capture
 * stacks, then summarise which methods appear most often. All lines go into one shared
 * StringBuilder under writeLock and reach disk only on Flush. Flush runs when an outermost scope
 * ends, a sampler is disposed, a stall is written, the idle callback fires or the watchdog starts.
 * Callers use the IDisposable results in using blocks, where a null result is harmless because
 * using skips Dispose on null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PECore
{
    /// <summary>
    /// Собствен измервател: записва в ApplicationData\ProjectEstimator\perf.log само
    /// ако съществува файл perf.on в същата папка. Без файла (потребителите) нито един
    /// метод не прави нищо.
    /// </summary>
    public static class PerfTrace
    {
        /// <summary>
        /// Guards buffer and counts; Write, Flush, Count and DumpCounts all take it.
        /// </summary>
        private static readonly object writeLock = new object();
        /// <summary>
        /// Text waits here between flushes, one line per Write, so nothing is on disk until Flush
        /// runs.
        /// </summary>
        private static readonly StringBuilder buffer = new StringBuilder();
        /// <summary>
        /// Started when the class is first touched, so every timestamp in the log is milliseconds
        /// since then, not since process start.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Null until the first read, so perf.on is checked once per process and creating or
        /// deleting it later takes effect only after a restart.
        /// </summary>
        private static bool? isEnabled;
        /// <summary>
        /// Nesting level of open Scopes; it is also the indent used by Note, DumpCounts and the
        /// TextChanged lines.
        /// </summary>
        private static int depth;
        /// <summary>
        /// Makes sure the TextChanged class handler is registered only once per process.
        /// </summary>
        private static bool textBoxesTracked;
        /// <summary>
        /// Number of live Samplers; the TextChanged handler writes only while this is above zero.
        /// </summary>
        private static int activeSamplers;
        /// <summary>
        /// Type.Method names from namespaces starting with PE or ProjectEstimator, collected by
        /// CaptureStack and used by WriteStall to split the application's own methods from
        /// framework frames; it only grows.
        /// </summary>
        private static readonly HashSet<string> ownMethods = new HashSet<string>();
        /// <summary>
        /// Time of the previous logged text change, or of the sampler start, so each TextChanged
        /// line can show the gap since the one before.
        /// </summary>
        private static double lastTextChange;
        /// <summary>
        /// Created lazily by Count and emptied by DumpCounts.
        /// </summary>
        private static Dictionary<string, int> counts;

        private static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ProjectEstimator"); }
        }

        public static bool IsEnabled
        {
            get
            {
                if (isEnabled == null)
                {
                    // Any exception from the existence check is treated as disabled, so
                    // diagnostics can never stop the program.
                    try { isEnabled = File.Exists(Path.Combine(Folder, "perf.on")); }
                    catch { isEnabled = false; }
                }
                return isEnabled.Value;
            }
        }

        public static IDisposable Measure(string name)
        {
            // Each returned Scope increments depth, so nested scopes must be disposed in reverse
            // order (using blocks) to keep the indentation right.
            if (!IsEnabled) return null;
            return new Scope(name);
        }

        /// <summary>Като Measure, но записва фразата само ако е траяла по-дълго от прага.
        /// Така пълното изброяване не задръства журнала.</summary>
        public static IDisposable MeasureIfSlow(string name, double thresholdMs)
        {
            // With a threshold of 50, a block that takes 12.3 ms writes nothing, while one that
            // takes 63.0 ms writes "name: 63.0 ms"; depth still advances either way.
            if (!IsEnabled) return null;
            return new Scope(name, thresholdMs);
        }

        /// <summary>Снима периодично стека на текущата нишка, докато обектът не бъде освободен.</summary>
        public static IDisposable Sample(string name)
        {
            if (!IsEnabled) return null;
            // Registers the text-change logger first, so edits made during the sampled window show
            // up between the stack summaries.
            TrackTextBoxes();
            // Samples the calling thread, so Sample must be called on the thread being observed,
            // normally the UI thread.
            return new Sampler(name, Thread.CurrentThread);
        }

        static void TrackTextBoxes()
        {
            if (textBoxesTracked) return;
            textBoxesTracked = true;

            // A class handler on TextBoxBase covers every text box in the application; the final
            // true makes it fire even for events already marked handled.
            EventManager.RegisterClassHandler(typeof(TextBoxBase), TextBoxBase.TextChangedEvent,
                new TextChangedEventHandler((object sender, TextChangedEventArgs e) =>
                {
                    // The handler stays registered for the rest of the process, so this counter is
                    // the only thing that turns its output on and off.
                    if (activeSamplers <= 0) return;
                    FrameworkElement box = sender as FrameworkElement;
                    BindingExpression binding = BindingOperations.GetBindingExpression(box, TextBox.TextProperty);
                    // Logs the binding path of Text, for example "Price" when Text is bound to
                    // Price; text boxes with no binding get the placeholder.
                    string property = binding != null && binding.ParentBinding.Path != null ? binding.ParentBinding.Path.Path : "(без връзка)";
                    string view = "";
                    DependencyObject parent = box;
                    while (parent != null)
                    {
                        // Walks up the visual tree, falling back to the logical parent where there
                        // is no visual parent; the first UserControl or Window found names the
                        // view, and view stays empty if none is found.
                        parent = VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent);
                        if (parent is UserControl || parent is Window) { view = parent.GetType().Name; break; }
                    }
                    double now = clock.Elapsed.TotalMilliseconds;
                    // Changes at 1000.0 ms and then 1012.5 ms give "+12.5 ms" on the second line.
                    Write(depth, string.Format("TextChanged {0} [{1}] {2} (+{3:n1} ms, фокус: {4}, видим: {5})",
                        view, box.Name, property, now - lastTextChange, box.IsKeyboardFocused, box.IsVisible));
                    lastTextChange = now;
                }), true);
        }

        /// <summary>Отбелязва до получаване кога интерфейсът се връща в покой.</summary>
        public static void UntilIdle(string name)
        {
            // Needs Application.Current for its dispatcher; outside a running WPF application the
            // call does nothing.
            if (!IsEnabled || Application.Current == null) return;

            double started = clock.Elapsed.TotalMilliseconds;
            // ApplicationIdle runs only after all higher-priority work such as input, layout and
            // render has drained. Started at 2000 ms with the callback at 2350 ms, it writes 350.0
            // ms.
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                Write(0, name + " - до свободен интерфейс: " + (clock.Elapsed.TotalMilliseconds - started).ToString("n1") + " ms");
                Flush();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>Записва бележка, без да издава число след нея.</summary>
        public static void Note(string text)
        {
            if (IsEnabled) Write(depth, text);
        }

        /// <summary>Брои за какво е отговарял разписанието.</summary>
        public static void Count(string key)
        {
            if (!IsEnabled) return;
            // Locked because counts are shared with DumpCounts and may be touched from any thread.
            lock (writeLock)
            {
                if (counts == null) counts = new Dictionary<string, int>();
                int current;
                // A new key leaves current at 0, so its first Count records 1.
                counts.TryGetValue(key, out current);
                counts[key] = current + 1;
            }
        }

        public static void DumpCounts(string title)
        {
            if (!IsEnabled) return;

            KeyValuePair<string, int>[] top;
            lock (writeLock)
            {
                if (counts == null || counts.Count == 0) return;
                // Takes the 25 largest counts and then clears the table, so each dump covers only
                // the counts since the previous dump.
                top = counts.OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; }).Take(25).ToArray();
                counts.Clear();
            }

            // Writing happens after the lock is released; Write takes writeLock itself.
            Write(depth, title + ":");
            foreach (KeyValuePair<string, int> p in top)
                Write(depth + 1, string.Format("{0,6}  {1}", p.Value, p.Key));
        }

        /// <summary>
        /// .NET has no StackTrace(Thread, bool): the stack of another thread cannot be read from
        /// inside the process (Thread.Suspend itself throws PlatformNotSupportedException there),
        /// so this throws too, and the callers' catch skips the snapshot.
        /// </summary>
        static StackTrace StackTraceOf(Thread target)
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Suspend is paired with Resume in finally, so the UI thread is resumed even if building
        /// the StackTrace throws. Any failure returns null, and the caller skips null.
        /// </summary>
        static string[] CaptureStack(Thread target)
        {
            try
            {
                target.Suspend();
                StackTrace stack;
                try { stack = StackTraceOf(target); }
                finally { target.Resume(); }

                StackFrame[] frames = stack.GetFrames();
                if (frames == null) return null;

                List<string> names = new List<string>();
                foreach (StackFrame f in frames)
                {
                    MethodBase m = f.GetMethod();
                    // Frames with no method or no declaring type are skipped.
                    if (m == null || m.DeclaringType == null) continue;
                    // Names carry no namespace or signature, so overloads of one method merge into
                    // a single entry.
                    string name = m.DeclaringType.Name + "." + m.Name;
                    string nspace = m.DeclaringType.Namespace ?? string.Empty;
                    // Чужите методи остават само имената.
                    if (nspace.StartsWith("PE") || nspace.StartsWith("ProjectEstimator"))
                        lock (ownMethods) { ownMethods.Add(name); }
                    names.Add(name);
                }
                return names.ToArray();
            }
            catch { return null; }
        }

        static void WriteStall(double elapsed, List<string[]> stacks)
        {
            // presence counts each method once per snapshot, so recursion does not inflate it; top
            // counts only frame 0, the innermost frame at the moment of capture.
            Dictionary<string, int> presence = new Dictionary<string, int>();
            Dictionary<string, int> top = new Dictionary<string, int>();

            foreach (string[] s in stacks)
            {
                foreach (string m in s.Distinct())
                {
                    int c;
                    presence.TryGetValue(m, out c);
                    presence[m] = c + 1;
                }
                if (s.Length > 0)
                {
                    int c;
                    top.TryGetValue(s[0], out c);
                    top[s[0]] = c + 1;
                }
            }

            // Percent of snapshots. For example, a method seen in 7 of 10 snapshots prints as "
            // 70%". The caller passes at least one snapshot, so there is no division by zero.
            Func<int, string> percent = delegate(int count) { return string.Format("{0,4:0}%", count * 100.0 / stacks.Count); };

            Write(0, "### БЛОКИРАНЕ " + elapsed.ToString("n0") + " ms (" + stacks.Count + " снимки)");

            // Lists up to 18 of the application's own methods, ordered by how many snapshots
            // contain them.
            Write(1, "наши методи:");
            lock (ownMethods)
                foreach (KeyValuePair<string, int> p in presence.Where(delegate(KeyValuePair<string, int> p) { return ownMethods.Contains(p.Key); })
                                                                .OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; })
                                                                .Take(18))
                    Write(2, percent(p.Value) + "  " + p.Key);

            Write(1, "път (без общите рамки):");
            // Framework frames in 97% or more of the snapshots are the common outer frames, and
            // those under 15% are noise. With 20 snapshots, counts 3 through 19 are listed and 20
            // is not, because 2000 is not below 1940.
            foreach (KeyValuePair<string, int> p in presence.Where(delegate(KeyValuePair<string, int> p)
                                                                   {
                                                                       return !ownMethods.Contains(p.Key) && p.Value * 100 >= stacks.Count * 15 && p.Value * 100 < stacks.Count * 97;
                                                                   })
                                                            .OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; })
                                                            .Take(22))
                Write(2, percent(p.Value) + "  " + p.Key);

            // The six most frequent innermost frames show where the thread was actually spending
            // its time.
            Write(1, "най-отгоре:");
            foreach (KeyValuePair<string, int> p in top.OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; }).Take(6))
                Write(2, percent(p.Value) + "  " + p.Key);

            Flush();
        }

        /// <summary>Снимки от нишката на интерфейса през кратко определен час.</summary>
        sealed class Sampler : IDisposable
        {
            /// <summary>
            /// Each Sampler owns a background thread that snapshots the target about every 15 ms
            /// until Dispose, then writes a summary.
            /// </summary>
            readonly string _name;
            readonly Thread _target;
            readonly Thread _thread;
            readonly List<string[]> _stacks = new List<string[]>();
            /// <summary>
            /// Volatile so that Run sees the stop request that Dispose sets from another thread.
            /// </summary>
            volatile bool _stop;

            public Sampler(string name, Thread target)
            {
                _name = name;
                _target = target;
                // Counted before the thread starts, so text changes are logged for the whole
                // window; lastTextChange is reset so the first gap is measured from the sampler
                // start.
                activeSamplers++;
                lastTextChange = clock.Elapsed.TotalMilliseconds;
                // A background thread, so a sampler that is never disposed cannot keep the process
                // alive.
                _thread = new Thread(Run) { IsBackground = true, Name = "PerfTrace sampler" };
                _thread.Start();
            }
            void Run()
            {
                while (!_stop)
                {
                    Thread.Sleep(15);
                    // Checked again after sleeping, so no snapshot is taken once Dispose has asked
                    // to stop.
                    if (_stop) break;
                    try
                    {
                        // The same Suspend and Resume pairing as CaptureStack, but these names are
                        // not added to ownMethods.
                        _target.Suspend();
                        StackTrace stack;
                        try { stack = StackTraceOf(_target); }
                        finally { _target.Resume(); }

                        StackFrame[] frames = stack.GetFrames();
                        if (frames == null) continue;
                        List<string> names = new List<string>();
                        foreach (StackFrame f in frames)
                        {
                            MethodBase m = f.GetMethod();
                            if (m == null || m.DeclaringType == null) continue;
                            names.Add(m.DeclaringType.Name + "." + m.Name);
                        }
                        // Locked because Dispose copies the list from another thread.
                        lock (_stacks) { _stacks.Add(names.ToArray()); }
                    }
                    catch { }
                }
            }

            public void Dispose()
            {
                _stop = true;
                activeSamplers--;
                // Waits at most one second and then summarises whatever was collected; the copy
                // below is taken under the same lock Run uses.
                _thread.Join(1000);

                List<string[]> stacks;
                lock (_stacks) { stacks = new List<string[]>(_stacks); }

                // В колко от снимките се среща всяка стойка (всяка - веднъж от снимка) и
                // кой е най-отгоре в стека.
                Dictionary<string, int> presence = new Dictionary<string, int>();
                Dictionary<string, int> top = new Dictionary<string, int>();
                foreach (string[] s in stacks)
                {
                    foreach (string m in s.Distinct())
                    {
                        int c;
                        presence.TryGetValue(m, out c);
                        presence[m] = c + 1;
                    }
                    if (s.Length > 0)
                    {
                        int c;
                        top.TryGetValue(s[0], out c);
                        top[s[0]] = c + 1;
                    }
                }

                Write(0, "=== Снимки на стека „" + _name + "“: " + stacks.Count);
                // Lists methods present in at least 5% of snapshots, up to 80 of them. With 40
                // snapshots a method seen twice (5%) is shown and one seen once (2.5%) is not;
                // Math.Max keeps the division valid when no snapshot was taken.
                foreach (KeyValuePair<string, int> p in presence.Where(delegate(KeyValuePair<string, int> p) { return p.Value * 100 >= stacks.Count * 5; })
                                                                .OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; })
                                                                .Take(80))
                    Write(1, string.Format("{0,5:0}%  {1}", p.Value * 100.0 / Math.Max(1, stacks.Count), p.Key));

                Write(0, "--- най-отгоре на стека:");
                // The 15 most frequent innermost frames, as a percent of all snapshots.
                foreach (KeyValuePair<string, int> p in top.OrderByDescending(delegate(KeyValuePair<string, int> p) { return p.Value; }).Take(15))
                    Write(1, string.Format("{0,5:0}%  {1}", p.Value * 100.0 / Math.Max(1, stacks.Count), p.Key));

                Flush();
            }
        }

        sealed class Scope : IDisposable
        {
            readonly string _name;
            readonly double _started;
            readonly int _depth;
            readonly double _threshold;

            /// <summary>
            /// A threshold of 0 always writes, because elapsed is never negative.
            /// </summary>
            public Scope(string name, double threshold = 0)
            {
                _name = name;
                _threshold = threshold;
                _started = clock.Elapsed.TotalMilliseconds;
                // Keeps the depth at creation and raises the shared counter, so scopes opened
                // inside this one indent one level deeper.
                _depth = depth++;
            }
            public void Dispose()
            {
                // Restores the depth to its value at creation instead of decrementing, so an inner
                // scope that was never disposed does not leave the indentation shifted after this
                // one ends.
                depth = _depth;
                double elapsed = clock.Elapsed.TotalMilliseconds - _started;
                if (elapsed >= _threshold)
                    Write(_depth, _name + ": " + elapsed.ToString("n1") + " ms");
                // Only the outermost scope flushes, so a whole nested tree of timings lands in the
                // file together.
                if (_depth == 0) Flush();
            }
        }

        static void Write(int indent, string text)
        {
            lock (writeLock)
            {
                // Each line is the timestamp right-aligned in 10 characters with one decimal, two
                // spaces, then two spaces per indent level before the text.
                buffer.AppendFormat("{0,10:n1}  {1}{2}{3}", clock.Elapsed.TotalMilliseconds, new string(' ', indent * 2), text, Environment.NewLine);
            }
        }

        /// <summary>
        /// The buffer is swapped out under the lock and the file is written outside it, so writers
        /// never wait on disk I/O. On a failed write, that text is dropped because the buffer was
        /// already cleared.
        /// </summary>
        static void Flush()
        {
            try
            {
                string text;
                lock (writeLock)
                {
                    text = buffer.ToString();
                    buffer.Clear();
                }
                if (text.Length > 0)
                    File.AppendAllText(Path.Combine(Folder, "perf.log"), text);
            }
            catch { }
        }

        /// <summary>Пази нишка, която на всеки няколо ms пита интерфейсната дали е жива.
        /// Ако не е - до повторно отговаряне снема стека ѝ и записва къде е затънала.</summary>
        public static void StartWatchdog(System.Windows.Threading.Dispatcher dispatcher, double thresholdMs)
        {
            // One watchdog per process; later calls, or calls with no dispatcher, are ignored.
            if (!IsEnabled || watchdog != null || dispatcher == null) return;

            Thread target = dispatcher.Thread;
            // With a threshold of 200 ms, snapshots start after 120 ms of waiting. A reply at 350
            // ms is logged as a stall with about 15 snapshots, while a reply at 150 ms has
            // snapshots but is below the threshold and is discarded.
            watchdog = new Thread(delegate()
            {
                while (true)
                {
                    ManualResetEvent answered = new ManualResetEvent(false);
                    double asked = clock.Elapsed.TotalMilliseconds;
                    List<string[]> stacks = new List<string[]>();

                    try
                    {
                        // Send is the highest dispatcher priority, so the reply comes as soon as
                        // the UI thread returns to its queue. If posting throws, the loop ends and
                        // the watchdog thread stops.
                        dispatcher.BeginInvoke(new Action(delegate { answered.Set(); }),
                                               System.Windows.Threading.DispatcherPriority.Send);
                    }
                    catch { break; }

                    // Докато чакаме, на кратки интервали взимаме стека на нишката на интерфейса,
                    // за да видим къде седи кода. Снимките се вземат само при нужда.
                    while (!answered.WaitOne(15))
                    {
                        if (clock.Elapsed.TotalMilliseconds - asked >= thresholdMs * 0.6)
                        {
                            string[] captured = CaptureStack(target);
                            if (captured != null) stacks.Add(captured);
                        }
                    }

                    double elapsed = clock.Elapsed.TotalMilliseconds - asked;
                    if (elapsed >= thresholdMs && stacks.Count > 0)
                        WriteStall(elapsed, stacks);
                    // A new event is made for each probe, and the 50 ms pause between probes
                    // limits the cost of watching.
                    answered.Close();
                    Thread.Sleep(50);
                }
            });
            watchdog.IsBackground = true;
            watchdog.Name = "PerfTrace watchdog";
            // Above-normal priority helps the watchdog keep running while the UI thread is busy.
            watchdog.Priority = ThreadPriority.AboveNormal;
            watchdog.Start();
            // Logs key presses and mouse clicks from the calling thread's input manager, so a
            // stall in the log can be matched to the input just before it; these lines reach disk
            // with the next flush.
            InputManager.Current.PreProcessInput += delegate(object sender, PreProcessInputEventArgs e)
            {
                InputEventArgs input = e.StagingItem.Input;

                KeyEventArgs key = input as KeyEventArgs;
                // Ctrl and Shift pressed on their own are skipped because they appear as modifiers
                // on the next key, so Ctrl+S is logged once as Control+S.
                if (key != null && input.RoutedEvent == Keyboard.KeyDownEvent &&
                    key.Key != Key.LeftCtrl && key.Key != Key.RightCtrl && key.Key != Key.LeftShift && key.Key != Key.RightShift)
                {
                    ModifierKeys modifiers = Keyboard.Modifiers;
                    // Alt combinations arrive as Key.System, with the real key in SystemKey.
                    Write(0, "> клавиш " + (modifiers != ModifierKeys.None ? modifiers.ToString() + "+" : "") + (key.Key == Key.System ? key.SystemKey : key.Key));
                    return;
                }

                MouseButtonEventArgs mouse = input as MouseButtonEventArgs;
                if (mouse != null && input.RoutedEvent == Mouse.MouseDownEvent)
                {
                    FrameworkElement source = mouse.OriginalSource as FrameworkElement;
                    // Logs the button and the clicked element's type, plus its Name when one is
                    // set.
                    Write(0, "> клик " + mouse.ChangedButton + " " + (source != null ? source.GetType().Name + (string.IsNullOrEmpty(source.Name) ? "" : " " + source.Name) : ""));
                }
            };

            Write(0, "Пазачът е пуснат (праг " + thresholdMs + " ms)");
            Flush();
        }

        /// <summary>
        /// Set on the first successful start and never cleared, which is what makes the watchdog
        /// start only once.
        /// </summary>
        static Thread watchdog;
    }
}
