/*
 * Starts the application behind a splash screen that runs on its own UI thread. The App
 * constructor shows the splash, feeds StartupTrace step messages into StartupSplash.ReportStep,
 * and routes reported and unhandled errors to the user, while settings and the license check warm
 * up on a thread-pool task. StartupSplash keeps step progress under one lock, so steps that arrive
 * before its thread has a Dispatcher are held and replayed. The splash closes itself once the main
 * window reports that it is shown. SplashSigmaField redraws the animated tile background every
 * frame and drives the percent text through its FrameAdvanced event.
 */
using PECommon.Services;
using PECore;
using PEModel;
using PESettings;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ProjectEstimator
{
    public partial class App : Application
    {
        /// <summary>
        /// Order matters: the splash is shown first, and StepLogged is subscribed before the first
        /// Step call so that the first step already reaches the bar.
        /// </summary>
        public App()
        {
            StartupSplash.Show();

            StartupTrace.StepLogged += StartupSplash.ReportStep;

            ErrorTrace.ErrorReported += OnErrorReported;

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;

            // TryMapStep maps this message to 5%; the prefix must stay in step with the strings
            // matched there.
            StartupTrace.Step("App: начало (сглобките са заредени)");

            // Настройките и лицензната проверка се подготвят във фонов режим,
            // докато стартовият екран е на мястото си.
            Task.Factory.StartNew(() =>
            {
                // Runs on a thread-pool thread alongside InitializeComponent and the main window's
                // construction; any exception here is swallowed, and the step message is then not
                // logged.
                try
                {
                    Settings.Load();
                    bool pe4 = PEAccessService.UserHelper.IsPE4Active;
                    StartupTrace.Step($"Фон: лицензната проверка е готова (активен: {pe4})");
                }
                catch { }
            });

            // Loads App.xaml, which sets StartupUri to the main view; the next step moves the bar
            // to 25%.
            InitializeComponent();
            StartupTrace.Step("App: темите са заредени");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // With this argument the main view never loads, so it never logs the shown step that
            // would close the splash; the splash is closed here instead.
            if (e.Args != null && Array.IndexOf(e.Args, "--design-gallery") >= 0)
            {
                StartupUri = new Uri("pack://application:,,,/PETheme;component/Controls/DesignGallery.xaml");
                StartupSplash.Close();
            }

            base.OnStartup(e);
        }

        private void OnErrorReported(ErrorReport report)
        {
            // Null reports and reports not flagged as user-visible produce no dialog.
            if (report is null || !report.IsUserVisible) return;

            // Съобщението се показва на UI нишката.
            System.Windows.Application app = System.Windows.Application.Current;
            if (app is null) return;
            // ErrorReported may be raised on any thread, so the dialog is queued to the
            // application's Dispatcher without blocking the reporter.
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The themed dialog is used only once a main window exists; earlier in startup
                    // a plain MessageBox shows the message.
                    if (app.MainWindow is not null)
                        DialogService.Alert(report.Message, "Грешка", 400);
                    else
                        MessageBox.Show(report.Message, "Грешка");
                }
                catch { }
            }));
        }

        /// <summary>
        /// Every UI-thread exception is marked handled after it is reported, so the application
        /// keeps running; shutdown failures are the one case that ends the process.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Грешка при спиране на приложението (InvalidOperationException от
            // Application.DoShutdown): записва се и процесът се прекратява.
            if (IsShutdownFailure(e.Exception))
            {
                ErrorTrace.Report(e.Exception);
                e.Handled = true;
                // Ends the process with exit code 0 once the failure has been reported; the return
                // after it is never reached.
                Environment.Exit(0);
                return;
            }

            ErrorTrace.Report(e.Exception, "Неочаквана грешка");
            e.Handled = true;
        }

        /// <summary>
        /// Recognised by stack trace text alone: an InvalidOperationException whose trace passes
        /// through Application.DoShutdown. An exception without a stack trace never matches.
        /// </summary>
        private static bool IsShutdownFailure(Exception exception) =>
            exception is InvalidOperationException && exception.StackTrace != null &&
            exception.StackTrace.Contains("System.Windows.Application.DoShutdown");

        /// <summary>
        /// ExceptionObject need not be an Exception; in that case the as-cast passes null to
        /// Report.
        /// </summary>
        private void OnDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            ErrorTrace.Report(e.ExceptionObject as Exception);
        }
    }

    /// <summary>
    /// Стартовият екран: показва се в собствен поток преди главния прозорец и се затваря,
    /// след като главният прозорец е показан. Стъпките на зареждането се докладват през
    /// <see cref="ReportStep"/> и движат лентата (вж. <see cref="ApplyProgress"/>).
    /// </summary>
    public static class StartupSplash
    {
        /// <summary>
        /// Sizes are in device-independent pixels. Side is the left inset shared by the title, the
        /// status row, the track and the fill, and BarWidth leaves the same inset on the right (40
        /// + 560 + 40 = 640).
        /// </summary>
        private const double SplashWidth = 640;
        private const double SplashHeight = 400;
        private const double CornerRadius = 16;
        private const double Side = 40;
        private const double BarWidth = 560;
        private const double BarHeight = 4;

        /// <summary>
        /// Set on the splash thread only after the window is shown; while it is null, ReportStep
        /// stores the step in the pending fields instead of queuing it.
        /// </summary>
        private static Dispatcher _dispatcher;
        private static Window _window;
        private static TextBlock _status;
        private static TextBlock _percent;
        private static Rectangle _barFill;
        /// <summary>
        /// Set once, by CloseAfter, and never cleared; after that, ReportStep and CloseAfter return
        /// at once.
        /// </summary>
        private static bool _isClosed;
        /// <summary>
        /// Hold only the latest step received before the Dispatcher exists. Earlier steps are
        /// overwritten, which loses nothing because the bar never moves back.
        /// </summary>
        private static double _pendingPercent;
        private static string _pendingLabel;
        /// <summary>
        /// The highest percent applied so far; it keeps the bar from moving back and is the base
        /// for the "VM: " steps in TryMapStep.
        /// </summary>
        private static double _lastPercent;
        /// <summary>
        /// Guards _dispatcher, _isClosed, the pending step and _lastPercent, which the reporting
        /// threads and the splash thread both touch.
        /// </summary>
        private static readonly object SyncRoot = new object();

        // Сигнализира, че потокът на екрана е създал и показал прозореца.
        private static readonly ManualResetEvent Ready = new ManualResetEvent (false);

        public static void Show()
        {
            // Gives WPF an assembly to resolve application resources against when none has been
            // set this early in startup.
            if (System.Windows.Application.ResourceAssembly is null)
            {
                System.Windows.Application.ResourceAssembly = typeof(StartupSplash).Assembly;
            }

            // Екранът живее в собствен STA поток, за да се рисува, докато UI нишката е заета.
            Thread thread = new Thread (RunSplashThread);
            // WPF windows need an STA thread; as a background thread it does not keep the process
            // alive after the main UI exits.
            thread.SetApartmentState (ApartmentState.STA);
            thread.IsBackground = true;
            thread.Name = "StartupSplash";
            // If the window is not up within the wait, startup continues anyway, and steps stay
            // pending until RunSplashThread publishes its Dispatcher.
            thread.Start ();

            // Изчаква се (най-много 2 s) прозорецът да се покаже.
            Ready.WaitOne (2000);
        }

        /// <summary>
        /// Приема доклад за стъпка от зареждането и го прехвърля към потока на екрана.
        /// Непознатите стъпки се пропускат.
        /// </summary>
        public static void ReportStep(string message)
        {
            // TryMapStep returns false for unknown messages, and these change nothing, not even
            // _lastPercent.
            if (_isClosed || message == null) return;
            if (!TryMapStep(message, out double percent, out string label)) return;

            // Example: a 60% step that arrives after 68% is raised to 68, so the bar holds its
            // place while the newer label is still shown.
            lock (SyncRoot)
            {
                // Никога назад: лентата не се връща.
                if (percent < _lastPercent) percent = _lastPercent;
                _lastPercent = percent;

                if (_dispatcher == null)
                {
                    // Потокът на екрана още не е готов — стойността се запазва за него.
                    _pendingPercent = percent;
                    _pendingLabel = label;
                    return;
                }
            }
            // The captured percent and label are applied on the splash thread; queued steps run in
            // order, and each one restarts the bar animation.
            _dispatcher.BeginInvoke(new Action(() => ApplyProgress(percent, label)));
        }

        /// <summary>
        /// Затваря стартовия екран веднага.
        /// </summary>
        public static void Close()
        {
            CloseAfter (TimeSpan.Zero);
        }

        /// <summary>
        /// Затваря екрана с избледняване за даденото време; при нулево време — веднага.
        /// </summary>
        private static void CloseAfter(TimeSpan fade)
        {
            // Claims the close under the lock so only the first call goes on. If the splash thread
            // has no Dispatcher yet, RunSplashThread later sees _isClosed and closes the window
            // itself.
            lock (SyncRoot)
            {
                if (_isClosed) return;
                _isClosed = true;

                if (_dispatcher == null) return;
            }
            _dispatcher.BeginInvoke(new Action(() =>
            {
                // A zero fade, or a window that was never built, shuts down at once; otherwise the
                // window's opacity fades to 0 and Shutdown runs when the animation completes.
                if (_window == null || fade <= TimeSpan.Zero)
                {
                    Shutdown();
                    return;
                }
                DoubleAnimation fadeOut = new DoubleAnimation (0, new Duration (fade));
                fadeOut.Completed += (_, _) => Shutdown();
                _window.BeginAnimation (UIElement.OpacityProperty, fadeOut);
            }));
        }

        /// <summary>
        /// Always runs on the splash thread, so CurrentDispatcher is the splash Dispatcher, and
        /// InvokeShutdown ends its Dispatcher.Run loop and lets the thread finish.
        /// </summary>
        private static void Shutdown()
        {
            _window?.Close();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Thread body: build and show the window, release Show, publish the Dispatcher, replay any
        /// pending step, then pump messages until Shutdown.
        /// </summary>
        private static void RunSplashThread()
        {
            try
            {
                try
                {
                    _window = BuildWindow();
                    _window.Show();
                    // Изчаква се прозорецът да премине през Loaded, преди да се сигнализира готовност.
                    _window.Dispatcher.Invoke (DispatcherPriority.Loaded, (Action) (() => {}));
                }
                finally
                {
                    // Set in finally so Show stops waiting even when building or showing the
                    // window throws; the outer catch then ends the thread without a Dispatcher,
                    // and later steps stay pending.
                    Ready.Set();
                }

                // Оттук нататък докладите идват на този Dispatcher; натрупаното дотук се
                // прилага веднага.
                double percent;
                string label;
                lock (SyncRoot)
                {
                    // From here on, ReportStep queues work to this Dispatcher instead of writing
                    // the pending fields; reading the pending values under the same lock ensures
                    // no step falls between the two paths.
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    percent = _pendingPercent;
                    label = _pendingLabel;

                    // Затворен още по време на зареждането: Dispatcher-ът не се пуска.
                    if (_isClosed)
                    {
                        // Returns without Dispatcher.Run, so the thread ends right after the
                        // window is closed.
                        _window.Close();
                        return;
                    }
                }

                // A pending percent of 0 means no mapped step has arrived yet, since every mapped
                // step is above 0%.
                if (percent > 0) ApplyProgress(percent, label);
                // Pumps this thread's messages, including the frame rendering of the tile
                // animation, until Shutdown calls InvokeShutdown.
                Dispatcher.Run();
            }
            catch
            {
                // Стартовият екран не бива да събори приложението.
            }
        }

        /// <summary>
        /// Layers from back to front: the clipped gradient canvas, the animated tile field, a
        /// left-to-right darkening wash, a 120-pixel band darkening the bottom, the title, the
        /// status row, and the bar track and fill; a thin border lies over the whole panel in the
        /// root grid.
        /// </summary>
        private static Window BuildWindow()
        {
            FontFamily michroma = ThemeFont("Michroma");
            FontFamily onest = ThemeFont("Onest");

            // The rounded-rectangle clip cuts off the corners, and the transparent, borderless
            // window built below leaves them see-through.
            Canvas panel = new Canvas
            {
                Width = SplashWidth,
                Height = SplashHeight,
                Background = Gradient(160, 0x3A6DB5, 0x2B5797, 0x1B3C6C),
                Clip = new RectangleGeometry(new Rect(0, 0, SplashWidth, SplashHeight), CornerRadius, CornerRadius)
            };

            SplashSigmaField field = new SplashSigmaField { Width = SplashWidth, Height = SplashHeight };
            panel.Children.Add(field);

            // Хоризонтално затъмняване отляво надясно.
            LinearGradientBrush wash = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0),
            };
            wash.GradientStops.Add(new GradientStop(Color.FromArgb(0xEB, 0x1B, 0x3C, 0x6C), 0.0));
            wash.GradientStops.Add(new GradientStop(Color.FromArgb(0x8C, 0x1B, 0x3C, 0x6C), 0.34));
            wash.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, 0x1B, 0x3C, 0x6C), 0.58));
            wash.Freeze();
            panel.Children.Add(new Rectangle { Width = SplashWidth, Height = SplashHeight, Fill = wash });

            LinearGradientBrush scrim = new LinearGradientBrush
            {
                StartPoint = new Point(0, 1),
                EndPoint = new Point(0, 0),
            };
            scrim.GradientStops.Add(new GradientStop(Color.FromArgb(0xF2, 0x17, 0x34, 0x5E), 0));
            scrim.GradientStops.Add(new GradientStop(Color.FromArgb(0x99, 0x17, 0x34, 0x5E), 0.55));
            scrim.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, 0x17, 0x34, 0x5E), 1));
            scrim.Freeze();
            // Anchored to the bottom edge: its top is at 400 − 120 = 280.
            Rectangle band = new Rectangle { Width = SplashWidth, Height = 120, Fill = scrim };
            Canvas.SetTop(band, SplashHeight - 120);
            panel.Children.Add(band);

            // Надпис (Michroma) в два реда с фиксирана височина на реда.
            TextBlock title = new TextBlock
            {
                FontFamily = michroma,
                FontSize = 30,
                Foreground = Brushes.White,
                LineHeight = 37.5,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            };
            title.Inlines.Add(new Run("PROJECT"));
            title.Inlines.Add(new LineBreak());
            title.Inlines.Add(new Run("ESTIMATOR"));
            Canvas.SetLeft(title, Side);
            Canvas.SetTop(title, 46);
            panel.Children.Add(title);

            // The status text sits at the left and the percent at the right of a grid as wide as
            // the bar; both are bottom-aligned, 48 pixels above the bottom edge, just over the bar
            // at 34.
            Grid progress = new Grid { Width = BarWidth };
            _status = new TextBlock
            {
                Text = "Стартиране…",
                FontFamily = onest,
                FontSize = 13,
                Foreground = Brush(0xC9DBF3),
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            _percent = new TextBlock
            {
                Text = "0%",
                FontFamily = michroma,
                FontSize = 15,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            progress.Children.Add(_status);
            progress.Children.Add(_percent);
            Canvas.SetLeft(progress, Side);
            Canvas.SetBottom(progress, 48);
            panel.Children.Add(progress);

            Rectangle track = new Rectangle
            {
                Width = BarWidth,
                Height = 4,
                RadiusX = 2,
                RadiusY = 2,
                Fill = new SolidColorBrush(Color.FromArgb(0x29, 0xFF, 0xFF, 0xFF)),
            };
            Canvas.SetLeft(track, Side);
            Canvas.SetBottom(track, 34);
            panel.Children.Add(track);

            LinearGradientBrush fillBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };
            fillBrush.GradientStops.Add(new GradientStop(ToColor (0xA9C4EA), 0));
            fillBrush.GradientStops.Add(new GradientStop(Colors.White, 1));
            fillBrush.Freeze();

            // Starts at zero width; ApplyProgress animates Width, and the percent text is derived
            // from that width.
            _barFill = new Rectangle
            {
                Width = 0,
                Height = 4,
                RadiusX = 2,
                RadiusY = 2,
                Fill = fillBrush,
            };
            Canvas.SetLeft(_barFill, Side);
            Canvas.SetBottom(_barFill, 34);
            panel.Children.Add(_barFill);

            // Процентите следват текущата ширина на лентата на всеки кадър.
            field.FrameAdvanced += (_, _) =>
            {
                // Reads the current animated Width on every frame, so the number counts up with
                // the bar; for example, a width of 168 gives 168 / 560 × 100 = 30%. The text is
                // replaced only when it changes.
                int shown = (int) Math.Round(_barFill.Width / BarWidth * 100);
                string text = Math.Max(0, Math.Min(100, shown)) + "%";
                if (_percent.Text != text) _percent.Text = text;
            };

            Grid root = new Grid();
            root.Children.Add(panel);
            root.Children.Add(new Border
            {
                Width = SplashWidth,
                Height = SplashHeight,
                CornerRadius = new System.Windows.CornerRadius(CornerRadius),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF)),
            });

            // ShowActivated false keeps the splash from taking focus when it appears;
            // AllowsTransparency requires WindowStyle.None.
            return new Window
            {
                Width = SplashWidth,
                Height = SplashHeight,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                UseLayoutRounding = true,
                SnapsToDevicePixels = true,
                Content = root,
            };
        }

        /// <summary>
        /// Шрифт от ресурсите на PETheme.
        /// </summary>
        private static FontFamily ThemeFont(string name)
        {
            // Loads the named family from the Fonts folder in the PETheme assembly's resources.
            return new FontFamily(new Uri("pack://application:,,,/PETheme;component/"), "./Fonts/#" + name);
        }

        /// <summary>
        /// Places the start and end points so that the gradient's 0 and 1 lines pass through the
        /// panel's farthest corners along the angle, which is measured clockwise from straight up.
        /// </summary>
        private static Brush Gradient(double angle, int from, int middle, int to)
        {
            // Линеен градиент под ъгъл (както в CSS), покриващ целия екран.
            double rad = angle * Math.PI / 180;
            double dx = Math.Sin(rad), dy = -Math.Cos(rad);
            const double w = SplashWidth, h = SplashHeight;
            // half is half the panel's extent projected onto the direction. Example at 160°: dx ≈
            // 0.342, dy ≈ 0.940 and half ≈ (218.9 + 375.9) / 2 ≈ 297.4, so the gradient runs from
            // about (218, −80) to (422, 480).
            double half = (Math.Abs(w * dx) + Math.Abs(h * dy)) / 2;
            LinearGradientBrush brush = new LinearGradientBrush
            {
                MappingMode = BrushMappingMode.Absolute,
                StartPoint = new Point(w / 2 - dx * half, h / 2 - dy * half),
                EndPoint = new Point(w / 2 + dx * half, h / 2 + dy * half),
                GradientStops =
                {
                    new GradientStop(ToColor(from), 0.0),
                    new GradientStop(ToColor(middle), 0.48),
                    new GradientStop(ToColor(to), 1.0),
                },
            };
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Splits a 0xRRGGBB value into bytes, and each byte cast drops the higher bits; for
        /// example, 0x102030 gives R 0x10, G 0x20 and B 0x30.
        /// </summary>
        private static Color ToColor(int rgb) =>
            Color.FromRgb((byte) (rgb >> 16), (byte) (rgb >> 8), (byte) rgb);

        private static SolidColorBrush Brush(int rgb)
        {
            SolidColorBrush brush = new SolidColorBrush(ToColor(rgb));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Движи лентата: за 200 ms до достигнатия процент, после бавно напред (до 12 точки,
        /// най-много 96%) до следващия доклад. На 100% лентата се довършва и екранът се затваря.
        /// </summary>
        private static void ApplyProgress(double percent, string label)
        {
            // There is nothing to animate until BuildWindow has created the bar.
            if (_barFill == null) return;

            if (percent >= 100)
            {
                // Fills the bar in 120 ms while a 180 ms fade starts at the same moment, so the
                // splash is gone about 180 ms after the final step; label is not used here.
                _barFill.BeginAnimation (FrameworkElement.WidthProperty, new DoubleAnimation(BarWidth, duration: TimeSpan.FromMilliseconds(120)));
                SetStatus("Готово");
                CloseAfter(TimeSpan.FromMilliseconds(180));
                return;
            }

            double fill = BarWidth * percent / 100;

            // Two stages: an eased 200 ms move to the reported fill, then a linear creep over the
            // next 4.8 s toward 12 points further, capped at 96%. Example: 30% moves to 168 and
            // then creeps to 42% (235.2); 90% creeps only as far as 96% (537.6).
            DoubleAnimationUsingKeyFrames attack = new DoubleAnimationUsingKeyFrames();
            attack.KeyFrames.Add (new EasingDoubleKeyFrame(
                fill,
                KeyTime.FromTimeSpan (TimeSpan.FromMilliseconds(200)),
                new QuadraticEase { EasingMode = EasingMode.EaseOut }));
            attack.KeyFrames.Add (new LinearDoubleKeyFrame (
                BarWidth * Math.Min (percent + 12, 96) / 100,
                KeyTime.FromTimeSpan (TimeSpan.FromSeconds(5))));
            // Starting a new animation replaces the running one and begins from the bar's current
            // width rather than from zero.
            _barFill.BeginAnimation (FrameworkElement.WidthProperty, attack);

            if (label != null) SetStatus(label);
        }

        private static void SetStatus(string text)
        {
            // Identical text is left alone, so repeated labels, such as those of the
            // view-preparation steps, do not restart the fade-in.
            if (_status.Text == text) return;
            _status.Text = text;
            _status.BeginAnimation (UIElement.OpacityProperty, new DoubleAnimation (0, 1, duration: TimeSpan.FromMilliseconds (250)));
        }

        /// <summary>
        /// Съпоставя доклад за стъпка с процент на лентата и текст за показване.
        /// </summary>
        private static bool TryMapStep(string message, out double percent, out string label)
        {
            // Matching is by prefix, in the order written, and the first match wins; anything else
            // returns false and ReportStep ignores it.
            percent = 0;
            label = null;

            if (message.StartsWith("App: начало")) { percent = 5; label = "Зареждане на темите…"; return true; }
            if (message.StartsWith("App: темите са заредени")) { percent = 25; label = "Зареждане на интерфейса…"; return true; }
            if (message.StartsWith("MainView: преди InitializeComponent")) { percent = 30; label = "Зареждане на интерфейса…"; return true; }
            if (message.StartsWith("MainView: InitializeComponent завърши")) { percent = 60; label = "Зареждане на настройките…"; return true; }

            if (message.StartsWith("MainView: LoadSettings завърши")) { percent = 68; label = "Подготовка на изгледите…"; return true; }
            if (message.StartsWith("MainView: CreateModels завърши")) { percent = 72; label = "Подготовка на изгледите…"; return true; }
            // Each view-model step adds one point to the highest percent so far and stops at 84,
            // below the 85% step that follows; for example, 72 → 73 → 74.
            if (message.StartsWith("VM: ")) { percent = Math.Min (_lastPercent + 1, 84); label = "Подготовка на изгледите…"; return true; }

            if (message.StartsWith("MainView: CreateViewModels завърши")) { percent = 85; label = "Подреждане на прозореца…"; return true; }
            if (message.StartsWith("MainView: DataContext е назначен")) { percent = 90; label = "Подреждане на прозореца…"; return true; }
            if (message.StartsWith("MainView: конструкторът завърши")) { percent = 93; label = "Показване на прозореца…"; return true; }
            // The final step carries no label; ApplyProgress sets its own text at 100% and closes
            // the splash.
            if (message.StartsWith("MainView: прозорецът е показан")) { percent = 100; return true; }

            return false;
        }
    }

    /// <summary>
    /// Фонът на стартовия екран: мрежа от заоблени квадратчета, които мигат, осветяват се от
    /// преминаваща вълна и изграждат буквата сигма, по която след това пробягва импулс.
    /// </summary>
    internal sealed class SplashSigmaField : FrameworkElement
    {
        /// <summary>
        /// A 26 × 16 grid of 15-pixel tiles on a 24-pixel pitch, inset by 10 pixels, so tile
        /// origins run from 10 to 610 across and from 10 to 370 down. The sigma starts at tile
        /// column 15, row 2.
        /// </summary>
        private const int Columns = 26, Rows = 16;
        private const double Pitch = 24, Offset = 10, Tile = 15, TileRadius = 4.2;
        private const int SigmaColumn = 15, SigmaRow = 2;
        private const double Build = 0.6, Load = 2.6, LoadCycle = 2.6;
        private const double TwinklePeriod = 6;

        // Клетките на сигмата в мрежа 5×5; всяка заема 2×2 квадратчета.
        private static readonly int[,] Sigma =
        {
            {0, 0}, {1, 0}, {2, 0}, {3, 0}, {4, 0},
            {2, 1}, {1, 2}, {2, 3},
            {0, 4}, {1, 4}, {2, 4}, {3, 4}, {4, 4},
        };

        /// <summary>
        /// The sigma cell index of each tile, or −1 for tiles outside the letter, computed once and
        /// shared by all instances.
        /// </summary>
        private static readonly int[,] SigmaIndex = BuildSigmaIndex();
        private static readonly double[,] Phase = BuildPhase();
        private static readonly SolidColorBrush[] Whites = BuildWhites();

        /// <summary>
        /// Each of the 13 cells covers a 2 × 2 block of tiles; for example, cell 5 at (2, 1) covers
        /// columns 19–20 and rows 4–5. The letter spans columns 15–24 and rows 2–11, which lie
        /// inside the grid.
        /// </summary>
        private static int[,] BuildSigmaIndex()
        {
            int[,] index = new int[Columns, Rows];
            for (int col = 0; col < Columns; col++)
                for (int row = 0; row < Rows; row++)
                    index[col, row] = -1;

            for (int i = 0; i < Sigma.GetLength(0); i++)
                for (int dx = 0; dx < 2; dx++)
                    for (int dy = 0; dy < 2; dy++)
                        index[SigmaColumn + Sigma[i, 0] * 2 + dx, SigmaRow + Sigma[i, 1] * 2 + dy] = i;
            return index;
        }

        /// <summary>
        /// A fixed pseudo-random value in [0, 1) for each tile, so tiles twinkle out of step with
        /// each other but the same way on every run.
        /// </summary>
        private static double[,] BuildPhase()
        {
            double[,] phase = new double[Columns, Rows];
            for (int col = 0; col < Columns; col++)
                for (int row = 0; row < Rows; row++)
                    phase[col, row] = Hash(col * 31 + row * 7);
            return phase;
        }

        /// <summary>
        /// One frozen white brush for each alpha byte, so OnRender can pick a brush per tile
        /// without creating new ones every frame.
        /// </summary>
        private static SolidColorBrush[] BuildWhites()
        {
            SolidColorBrush[] brushes = new SolidColorBrush[256];
            for (int a = 0; a < 256; a++)
            {
                brushes[a] = new SolidColorBrush(Color.FromArgb((byte) a, 255, 255, 255));
                brushes[a].Freeze();
            }
            return brushes;
        }

        public event EventHandler FrameAdvanced;

        /// <summary>
        /// Started on Loaded, so every animation time below counts from the moment the field is
        /// first loaded.
        /// </summary>
        private readonly Stopwatch _clock = new Stopwatch();

        public SplashSigmaField()
        {
            IsHitTestVisible = false;
            // Rendering is a static event; subscribing on Loaded and unsubscribing on Unloaded
            // ties the per-frame redraw to the time the element spends in the tree.
            Loaded += (_, _) => { _clock.Start(); CompositionTarget.Rendering += OnRendering; };
            Unloaded += (_, _) => CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Called once for each rendered frame: requests a full redraw and lets the splash update
        /// its percent text.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            InvalidateVisual();
            FrameAdvanced?.Invoke(this, EventArgs.Empty);
        }
        protected override void OnRender(DrawingContext context)
        {
            base.OnRender(context);
            // Timeline in seconds: a diagonal light sweep during the first 1.2, the sigma tiles
            // popping in between about 0.75 and 2.24, and from 2.7 on a pulse running along the
            // letter in repeating 2.6-second cycles.
            double t = _clock.Elapsed.TotalSeconds;

            // The sweep moves from −120 to 1200 over 1.2 s, past the largest x + y of any tile
            // (610 + 370 = 980).
            double sweep = Animate(-120, 1200, 0, 1.2, t, EaseInOutCubic);

            // MaxValue means no pulse is active; it stays so before 2.7 s and during the last 0.8
            // s of each cycle.
            double active = double.MaxValue;
            double relative = t - 2.7;
            if (relative >= 0)
            {
                // During the first 1.8 s of each cycle the pulse runs from −2 to 15, two cells
                // past each end of the 13-cell letter, so it enters and leaves with no tile
                // enlarged.
                double phase = relative % LoadCycle;
                if (phase <= 1.8)
                    active = Animate(-2, Sigma.GetLength(0) + 2, 0, 1.8, phase, EaseInOutCubic);
            }

            for (int col = 0; col < Columns; col++)
            {
                for (int row = 0; row < Rows; row++)
                {
                    double x = Offset + Pitch * col, y = Offset + Pitch * row;

                    double wavefront = x + y - sweep;
                    // Tiles on the diagonal x + y = sweep get full glow, which falls to none 130
                    // pixels away, so the light moves as a diagonal band.
                    double glow = Math.Max(0, 1 - Math.Abs(wavefront) / 130);
                    // Base alpha is 0.06, with up to 0.06 more from twinkle and 0.16 from glow, so
                    // background tiles never exceed 0.28.
                    double alpha = 0.06 + 0.06 * Twinkle(t, Phase[col, row]) + 0.16 * glow;

                    double scale = 1;
                    int index = SigmaIndex[col, row];
                    if (index >= 0)
                    {
                        // Cells appear in list order, 0.09 s apart, starting at 0.75 s, and tiles
                        // at odd offsets inside a cell wait up to 0.06 s longer. Example: the
                        // bottom-right tile of cell 0 starts at 0.75 + 0 + 0.06 = 0.81 s.
                        double delay = 0.75 + index * 0.09 + ((col - SigmaColumn) % 2 + (row - SigmaRow) % 2) * 0.03;
                        // Each tile takes 0.35 s to appear; the clamp to [0, 1] cuts off the
                        // EaseOutBack overshoot.
                        double built = Math.Min(1, Math.Max(0, Animate(0, 1, delay, delay + 0.35, t, EaseOutBack)));

                        // The pulse is 1 on the cell at the pulse position and fades to 0 at 1.4
                        // cells away.
                        double pulse = active == double.MaxValue ? 0 : Math.Max(0, 1 - Math.Abs(index - active) / 1.4);

                        // Blends toward 0.96 by how far the tile is built, so a fully built sigma
                        // tile sits at 0.96 whatever its twinkle or glow.
                        alpha += (0.96 - alpha) * built;
                        scale = 1 + 0.22 * pulse;
                    }

                    // Scaled tiles grow around their centre: at full pulse a tile is 15 × 1.22 =
                    // 18.3 pixels, shifted by −1.65 on both axes, with its corner radius scaled to
                    // match.
                    double size = Tile * scale;
                    // Alpha is capped at 1 and rounded to a byte that indexes Whites; it never
                    // falls below 0.06, so the index stays in range.
                    context.DrawRoundedRectangle(
                        Whites[(int) Math.Round(Math.Min(1, alpha) * 255)],
                        null,
                        new Rect(x + (Tile - size) / 2, y + (Tile - size) / 2, size, size),
                        TileRadius * scale,
                        TileRadius * scale);
                }
            }
        }

        /// <summary>
        /// Returns the fractional part of a large scaled sine: a value in [0, 1) that looks random
        /// but depends only on n.
        /// </summary>
        private static double Hash(double n)
        {
            double value = Math.Sin(n * 127.1 + 311.7) * 43758.5453;
            return value - Math.Floor(value);
        }

        /// <summary>
        /// The period is TwinklePeriod / 2 = 3 s; the clamp keeps each tile dark for half of every
        /// cycle, and phase × 6.283 (about 2π) shifts each tile's cycle.
        /// </summary>
        private static double Twinkle(double t, double phase) =>
            Math.Max(0, Math.Sin(t / TwinklePeriod * Math.PI * 2 * 2 + phase * 6.283));

        /// <summary>
        /// Returns from before start and to after end, and the eased value in between.
        /// </summary>
        private static double Animate(double from, double to, double start, double end, double t, Func<double, double> ease)
        {
            double progress = Math.Max(0, Math.Min(1, (t - start) / (end - start)));
            return from + (to - from) * ease(progress);
        }

        /// <summary>
        /// Maps 0 to 0, 0.5 to 0.5 and 1 to 1, moving slowly at both ends.
        /// </summary>
        private static double EaseInOutCubic(double x) =>
            x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2;

        /// <summary>Ease-out-back.</summary>
        private static double EaseOutBack(double x) => 1 + 2.70158 * Math.Pow(x - 1, 3) + 1.70158 * Math.Pow(x - 1, 2);
    }
}
