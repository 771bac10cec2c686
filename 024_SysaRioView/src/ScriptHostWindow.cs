/*
 * Hosts one plugin script in a resizable dialog. The script panel fills the body, and the footer
 * holds a status line and one button that reruns or, during a long run, stops. The constructor
 * wires a ScriptRunner to the panel and starts the first run once the window is loaded. Runner
 * events drive the status: Started arms a short delay so quick runs show no busy state, and
 * progress reports plus a half-second timer refresh the busy text. The panel's Rendered event then
 * ends the busy state and shows the outcome. Requested actions run afterwards: they are passed to
 * the host through events or the converter, or refused with a message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PECore;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    // Прозорецът на един плъгин - хедър с името, състоянието в долната лента и бутон за ново изпълнение.
    public class ScriptHostWindow : DialogWindow
    {
        /// <summary>
        /// All times and numbers are formatted with this culture, so decimals use a comma, as in
        /// 2,50 s.
        /// </summary>
        private static readonly CultureInfo Bulgarian = CultureInfo.GetCultureInfo("bg-BG");

        private readonly ScriptPanel _panel = new ScriptPanel();
        private readonly TextBlock _statusText = new TextBlock();
        private readonly Icon _statusIcon = new Icon();
        /// <summary>
        /// Created once per window and disposed on close; UpdatePlugin swaps only its program.
        /// </summary>
        private readonly ScriptRunner _runner;
        private readonly ScriptContext _context;
        /// <summary>
        /// _busyTimer delays the busy display by 250 ms after a run starts. _elapsedTimer then
        /// refreshes it every 500 ms until the runner is idle.
        /// </summary>
        private readonly DispatcherTimer _busyTimer;
        private readonly DispatcherTimer _elapsedTimer;
        private Button _rerunButton;
        /// <summary>
        /// _runStarted and _progress are reset on Started. StopBusy clears _progress and
        /// _stopShown.
        /// </summary>
        private DateTime _runStarted;
        private ScriptProgressEventArgs _progress;
        private bool _stopShown;
        /// <summary>
        /// Changes only through UpdatePlugin.
        /// </summary>
        private PluginInfo _plugin;
        /// <summary>
        /// A null plugin throws. A null context is replaced by an empty one, so _context is never
        /// null.
        /// </summary>
        public ScriptHostWindow(PluginInfo plugin, ScriptContext context, bool isStandalone)
        {
            if (plugin == null)
                throw new ArgumentNullException("plugin");

            _plugin = plugin;
            _context = context ?? new ScriptContext();
            IsStandalone = isStandalone;

            IconKind = "bolt";
            HideMaximizeButton = false;
            ResizeMode = ResizeMode.CanResize;
            SizeToContent = SizeToContent.Manual;
            Width = 880;
            Height = 700;
            MinWidth = 480;
            MinHeight = 360;
            // Only the standalone window gets its own taskbar entry.
            ShowInTaskbar = isStandalone;

            _runner = new ScriptRunner(plugin.Program, _context.Snapshot, new DispatcherSynchronizationContext(Dispatcher));
            _runner.IsStandalone = isStandalone;
            // The handler reads _busyTimer when it fires. The first run starts only on Loaded,
            // after the timers below exist.
            _runner.Started += delegate
            {
                _runStarted = DateTime.Now;
                _progress = null;
                // Stopping before starting restarts the 250 ms delay from zero if a new run begins
                // while an earlier delay is pending.
                _busyTimer.Stop();
                _busyTimer.Start();   // лекият скрипт се смята за милисекунди - индикатор няма да мигне
            };
            _busyTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = TimeSpan.FromMilliseconds(250) };
            // Fires once: it stops itself, hands over to the repeating elapsed timer and shows the
            // busy text right away.
            _busyTimer.Tick += delegate
            {
                _busyTimer.Stop();
                _elapsedTimer.Start();
                ShowBusy();
            };
            _elapsedTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = TimeSpan.FromMilliseconds(500) };
            // Stops itself once the runner is idle, even if no Rendered or Stopped event has
            // stopped it.
            _elapsedTimer.Tick += delegate
            {
                if (_runner.IsRunning)
                    ShowBusy();
                else
                    _elapsedTimer.Stop();
            };
            // The last report is kept, so later timer ticks keep showing its percent and text.
            _runner.ProgressChanged += delegate(object sender, ScriptProgressEventArgs e)
            {
                _progress = e;
                ShowBusy();
            };
            // The status gives the time of the stop and says that F5 runs the script again.
            _runner.Stopped += delegate
            {
                StopBusy();
                SetStatus("info", "PE.Brush.Primary", "Спряно в " + DateTime.Now.ToString("HH:mm:ss", Bulgarian) + " · „Изпълни наново“ (F5) го пуска пак");
            };
            _panel.Runner = _runner;
            _panel.Rendered += Panel_Rendered;
            // Requests from the panel to show a row's source go through Reveal, which ignores them
            // when the host gave no callback.
            _panel.SourceRequested += delegate(object sender, ScriptSourceEventArgs e) { Reveal(e.Source, e.Table); };
            Content = _panel;
            Footer = CreateFooter();

            ApplyHeader();
            SetStatus("hourglass_empty", "PE.Brush.InkMuted", "Изпълнява се…");

            // The first run waits for Loaded, because RunActions does nothing while the window is
            // not loaded.
            Loaded += delegate { _runner.RunNow(); };
        }
        // Самостоятелен прозорец ли е (с Project Estimator зад гърба му или без него).
        public bool IsStandalone { get; private set; }

        public PluginInfo Plugin
        {
            get { return _plugin; }
        }

        public ScriptContext Context
        {
            get { return _context; }
        }

        public ScriptRunner Runner
        {
            get { return _runner; }
        }

        public ScriptPanel Panel
        {
            get { return _panel; }
        }
        // Самостоятелен прозорец без отворен обект: скриптът гледа, не записва.
        public bool WriteDenied
        {
            get { return _runner.WriteDenied; }
            set { _runner.WriteDenied = value; }
        }
        public IScriptFiles Files
        {
            get { return _runner.Files; }
            set { _runner.Files = value; }
        }
        // Преобразуването на файлове - дава го Project Estimator.
        public IFileConverter Converter { get; set; }
        private string _notice;
        // Реда под името.
        public string Notice
        {
            get { return _notice; }
            // Setting the notice rebuilds the subtitle at once.
            set { _notice = value; ApplyHeader(); }
        }
        /// <summary>
        /// Raised after a run whose result asks for the matching change in the host, with the whole
        /// run result as arguments. Without a subscriber, the user is told to run the script from
        /// the main application.
        /// </summary>
        public event EventHandler<ScriptRunCompletedEventArgs> EstimateRowsRequested;
        public event EventHandler<ScriptRunCompletedEventArgs> ScheduleStartsRequested;
        public event EventHandler<ScriptRunCompletedEventArgs> EstimateChangesRequested;
        // Вика се, когато Project Estimator е записал нова версия на данните.
        public void DataChanged()
        {
            // Only forwards to the runner; the window starts no run here.
            _runner.DataChanged();
        }
        public void Rerun()
        {
            // Used by the button and by F5. It calls RunNow whether or not a run is in progress.
            _runner.RunNow();
        }
        // Заменя програмата (след редактиране в Project Estimator).
        public void UpdatePlugin(PluginInfo plugin)
        {
            // A null plugin or one with the same hash is ignored, so resending an unchanged
            // program touches neither the header nor the runner.
            if (plugin == null || string.Equals(plugin.Hash, _plugin.Hash, StringComparison.Ordinal))
                return;

            _plugin = plugin;
            ApplyHeader();
            _runner.UpdateProgram(plugin.Program);
        }
        private FrameworkElement CreateFooter()
        {
            Button rerun = new Button
            {
                Content = "Изпълни наново",
                ToolTip = "Изпълнява скрипта наново с текущите данни (F5)",
                MinWidth = 140
            };
            Ui.SetIcon(rerun, "refresh");
            AutomationName(rerun, "Изпълни наново");
            rerun.Click += delegate
            {
                // The click depends on the current mode. Once ShowBusy has turned the button into
                // a stop button and the run is still going, it stops; otherwise it reruns.
                if (_stopShown && _runner.IsRunning)
                    _runner.Stop();
                else
                    Rerun();
            };
            _rerunButton = rerun;

            _statusIcon.Size = 16;
            _statusIcon.Margin = new Thickness(0, 0, 8, 0);
            _statusIcon.VerticalAlignment = VerticalAlignment.Center;
            _statusText.VerticalAlignment = VerticalAlignment.Center;
            _statusText.TextTrimming = TextTrimming.CharacterEllipsis;
            _statusText.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            AutomationName(_statusText, "Състояние на скрипта");

            DockPanel status = new DockPanel { VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(_statusIcon, Dock.Left);
            status.Children.Add(_statusIcon);
            status.Children.Add(_statusText);

            // The button is docked right and added first, so the status fills the remaining width
            // and its text is cut with an ellipsis when space is short.
            DockPanel footer = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(rerun, Dock.Right);
            footer.Children.Add(rerun);
            footer.Children.Add(status);

            return footer;
        }
        private static void AutomationName(DependencyObject element, string name)
        {
            System.Windows.Automation.AutomationProperties.SetName(element, name);
        }
        /// <summary>
        /// The subtitle joins the non-empty parts with middle dots in a fixed order: version,
        /// author, data source, notice. It is cleared when all are empty. A standalone window
        /// always names its source as having no host data, instead of using the context
        /// description.
        /// </summary>
        private void ApplyHeader()
        {
            Header = _plugin.Name;
            Title = _plugin.Name + " — ПЕ Скрипт";

            List<string> parts = new List<string>();
            if (_plugin.Version.Length > 0)
                parts.Add("версия " + _plugin.Version);
            if (_plugin.Author.Length > 0)
                parts.Add(_plugin.Author);

            string source = IsStandalone ? "самостоятелно, без данните на Project Estimator" : _context.Description;
            if (!string.IsNullOrEmpty(source))
                parts.Add(source);

            if (!string.IsNullOrEmpty(_notice))
                parts.Add(_notice);

            Subtitle = parts.Count > 0 ? string.Join(" · ", parts) : null;
        }
        /// <summary>
        /// Shows the percent and text once a progress report has arrived, and appends whole elapsed
        /// seconds from two seconds on. Example: 3.7 s into a run at 42.4 percent, the line ends in
        /// "42 % · text · 3 s". With the 250 ms delay and 500 ms ticks, the button becomes a stop
        /// button on the first tick at or after one second, once per run.
        /// </summary>
        private void ShowBusy()
        {
            TimeSpan elapsed = DateTime.Now - _runStarted;

            string text = _progress != null
                ? "Изчислява се… " + _progress.Percent.ToString("0", Bulgarian) + " %"
                : "Изпълнява се…";

            if (_progress != null && _progress.Text.Length > 0)
                text += " · " + _progress.Text;

            if (elapsed.TotalSeconds >= 2)
                text += " · " + ((int)elapsed.TotalSeconds).ToString(Bulgarian) + " s";

            SetStatus("hourglass_empty", "PE.Brush.InkMuted", text);

            if (!_stopShown && elapsed.TotalSeconds >= 1 && _rerunButton != null)
            {
                _stopShown = true;
                _rerunButton.Content = "Спри";
                _rerunButton.ToolTip = "Спира изчислението - остава предишният резултат";
                Ui.SetIcon(_rerunButton, "block");
                AutomationName(_rerunButton, "Спри");
            }
        }
        /// <summary>
        /// Stops both timers and drops the progress. The button is restored only if it had been
        /// switched, so repeated calls change nothing more.
        /// </summary>
        private void StopBusy()
        {
            _busyTimer.Stop();
            _elapsedTimer.Stop();
            _progress = null;

            if (!_stopShown || _rerunButton == null)
                return;

            _stopShown = false;
            _rerunButton.Content = "Изпълни наново";
            _rerunButton.ToolTip = "Изпълнява скрипта наново с текущите данни (F5)";
            Ui.SetIcon(_rerunButton, "refresh");
            AutomationName(_rerunButton, "Изпълни наново");
        }
        /// <summary>
        /// Runs after the panel has shown a run's result: ends the busy state, refreshes the header
        /// and status, reveals a requested row in the host and defers the other actions.
        /// </summary>
        private void Panel_Rendered(object sender, ScriptRunCompletedEventArgs e)
        {
            StopBusy();
            ScriptRunResult result = e.Result;
            ApplyHeader();
            ShowStatus(result);

            if (result == null)
                return;

            // Only the first show request is revealed.
            if (result.ShowRequests.Count > 0)
                Reveal(result.ShowRequests[0].Source, result.ShowRequests[0].Table);

            // Show requests alone do not schedule RunActions; any of the other five lists does.
            if (result.AddedRows.Count > 0 || result.Exports.Count > 0 || result.Conversions.Count > 0 || result.ScheduleStarts.Count > 0 || result.EstimateChanges.Count > 0)
            {
                // След като панелът е нарисувал резултата.
                Dispatcher.BeginInvoke(new Action(() => RunActions(e)), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Handles actions in a fixed order: added rows, exports, schedule starts, estimate
        /// changes, then conversions. It does nothing if the window closed before this deferred
        /// call. Because conversions come last, returning early for a missing converter skips
        /// nothing else.
        /// </summary>
        private void RunActions(ScriptRunCompletedEventArgs e)
        {
            if (!IsLoaded)
                return;

            ScriptRunResult result = e.Result;

            if (result.AddedRows.Count > 0)
            {
                // The event is copied to a local, so the null check and the call use the same
                // delegate.
                EventHandler<ScriptRunCompletedEventArgs> handler = EstimateRowsRequested;
                if (handler != null)
                    handler(this, e);
                else
                    MessageDialog.Alert("Редовете се добавят в сметката от Project Estimator - пуснете скрипта там.", Plugin.Name);
            }

            // Each export opens its own save dialog in turn. Every successful save rewrites the
            // status and adds an Open link, so with several exports the last saved file is shown.
            foreach (ExportRequest request in result.Exports)
            {
                string path = ScriptExcelExport.Export(this, request);
                if (path != null)
                {
                    SetStatus("check_circle", "PE.Brush.InkFaint", "Записан е „" + System.IO.Path.GetFileName(path) + "“ · " + DateTime.Now.ToString("HH:mm:ss", Bulgarian));
                    ScriptExcelExport.AddOpenLink(_statusText, path);
                }
            }

            if (result.ScheduleStarts.Count > 0)
            {
                EventHandler<ScriptRunCompletedEventArgs> handler = ScheduleStartsRequested;
                if (handler != null)
                    handler(this, e);
                else
                    MessageDialog.Alert("Задачите се местят в графика от Project Estimator - пуснете скрипта там.", Plugin.Name);
            }

            if (result.EstimateChanges.Count > 0)
            {
                EventHandler<ScriptRunCompletedEventArgs> handler = EstimateChangesRequested;
                if (handler != null)
                    handler(this, e);
                else
                    MessageDialog.Alert("Сметката се променя от Project Estimator - пуснете скрипта там.", Plugin.Name);
            }

            if (result.Conversions.Count > 0)
            {
                if (Converter == null)
                {
                    MessageDialog.Alert("Файловете се преобразуват от Project Estimator - пуснете скрипта там.", Plugin.Name);
                    return;
                }

                FileConversionReport report = FileConversionDialog.Run(this, Plugin.Name, result.Conversions, Converter);
                // Any failed file turns the status into a warning, and a null report leaves the
                // status as it was.
                if (report != null)
                    SetStatus(report.Failed > 0 ? "warning" : "check_circle", report.Failed > 0 ? "PE.Brush.Warn" : "PE.Brush.InkFaint", report.Text + " · " + DateTime.Now.ToString("HH:mm:ss", Bulgarian));
            }
        }
        /// <summary>
        /// An error outranks a stop, which outranks success, and the error names the script line
        /// only when it is positive. Every variant ends with the clock time and the run's duration.
        /// </summary>
        private void ShowStatus(ScriptRunResult result)
        {
            if (result == null)
                return;

            string time = string.Format(Bulgarian, "{0:HH:mm:ss} · за {1}", DateTime.Now, Duration(result.Elapsed));

            if (result.Error != null)
            {
                string where = result.Error.Line > 0 ? string.Format(Bulgarian, "Грешка на ред {0}", result.Error.Line) : "Грешка";
                SetStatus("error", "PE.Brush.Danger", where + " · " + time);
                return;
            }

            if (result.WasStopped)
            {
                SetStatus("info", "PE.Brush.Primary", "Скриптът спря · " + time);
                return;
            }

            SetStatus("check_circle", "PE.Brush.InkFaint", "Обновено в " + time);
        }

        /// <summary>
        /// Uses two decimals under 10 seconds and one decimal from 10 on, with a fixed text below
        /// 0.01 s. Example: 0.4 s gives "0,40 s" and 12.34 s gives "12,3 s".
        /// </summary>
        private static string Duration(TimeSpan elapsed)
        {
            double seconds = elapsed.TotalSeconds;
            if (seconds < 0.01)
                return "под 0,01 s";

            return string.Format(Bulgarian, seconds < 10 ? "{0:0.00} s" : "{0:0.0} s", seconds);
        }
        /// <summary>
        /// Setting Text replaces all inlines, so any Open link added earlier disappears. The icon
        /// colour is a theme resource reference.
        /// </summary>
        private void SetStatus(string icon, string brushKey, string text)
        {
            _statusIcon.Kind = icon;
            _statusIcon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, brushKey);
            _statusText.Text = text;
        }
        /// <summary>
        /// Forwards a source object and table name to the host's callback. Nothing happens without
        /// a source or a callback, and a failing callback is only logged.
        /// </summary>
        private void Reveal(object source, string table)
        {
            if (source == null || _context.Reveal == null)
                return;

            try
            {
                _context.Reveal(source, table);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: показването на ред не успя - " + ex.Message);
            }
        }
        /// <summary>
        /// F5 is handled in the preview phase, so it reruns even when a focused child would handle
        /// the key.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                e.Handled = true;
                Rerun();
                return;
            }

            base.OnPreviewKeyDown(e);
        }
        // Esc не затваря самостоятелния прозорец, нито когато фокусът е в текстово поле.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && (IsStandalone || Keyboard.FocusedElement is TextBox))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
        /// <summary>
        /// The timers, whose ticks query the runner, stop and the panel is detached before the
        /// runner is disposed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _busyTimer.Stop();
            _elapsedTimer.Stop();
            _panel.Runner = null;
            _runner.Dispose();
            base.OnClosed(e);
        }
    }
}
