/*
 * Supplies a themed window that draws its own title bar. It computes the widths of a title slot
 * and an optional center toolbar from the measured widths of the template parts around them,
 * shortens the title in the middle with an ellipsis, and turns a trailing asterisk into a dirty
 * flag. Title, size, DPI and visibility changes all lead into UpdateTitleBarLayout, which does
 * nothing until OnApplyTemplate has found the template parts. Once the native handle exists, it
 * requests rounded corners, clamps the minimum size to the current monitor's work area, and hooks
 * window messages to hold back a system close of the main window when OwnedCloseGuard asks for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace PETheme.Controls
{
    // Custom-chrome window: title bar layout, margin inside the monitor while maximized,
    // and a minimum size fitted to the current monitor's work area.

    [TemplatePart(Name = "PART_Root", Type = typeof(FrameworkElement))]
    public class PEWindow : Window
    {
        /// <summary>
        /// PART_Root; its ActualWidth drives the title bar layout and its Margin carries the inset
        /// used while maximized.
        /// </summary>
        private FrameworkElement _root;
        /// <summary>
        /// Template parts found in OnApplyTemplate. Missing side parts count as zero width in
        /// OuterWidth, while a missing _titleCenter stops the layout entirely.
        /// </summary>
        private FrameworkElement _titleLeft, _titleRight, _titleStatus, _caption, _dirtyPill, _titleCenter;
        /// <summary>
        /// Shows the fitted title; its font settings also feed Measure.
        /// </summary>
        private TextBlock _titleText;
        /// <summary>
        /// The CenterContent element that currently carries a visibility handler, kept so the
        /// handler can be removed when CenterContent is replaced.
        /// </summary>
        private UIElement _watchedCenter;

        /// <summary>
        /// Fraction of the root width that the center content asks for before clamping; with the
        /// 0.42 default, a root 1000 wide prefers 420.
        /// </summary>
        public static readonly DependencyProperty CenterContentWidthRatioProperty =
            DependencyProperty.Register(nameof(CenterContentWidthRatio), typeof(double), typeof(PEWindow),
                new FrameworkPropertyMetadata(0.42, OnTitleBarLayoutChanged));

        public static readonly DependencyProperty CenterContentMinWidthProperty =
            DependencyProperty.Register(nameof(CenterContentMinWidth), typeof(double), typeof(PEWindow),
                new FrameworkPropertyMetadata(220d, OnTitleBarLayoutChanged));

        /// <summary>
        /// The minimum is applied after the maximum, so if CenterContentMinWidth were 500 and
        /// CenterContentMaxWidth 400, the preferred width would be 500.
        /// </summary>
        public static readonly DependencyProperty CenterContentMaxWidthProperty =
            DependencyProperty.Register(nameof(CenterContentMaxWidth), typeof(double), typeof(PEWindow),
                new FrameworkPropertyMetadata(960d, OnTitleBarLayoutChanged));

        /// <summary>
        /// Has no change callback, so setting it does not rerun the title bar layout.
        /// </summary>
        public static readonly DependencyProperty QuickAccessContentProperty =
            DependencyProperty.Register(nameof(QuickAccessContent), typeof(object), typeof(PEWindow),
                new FrameworkPropertyMetadata(null));

        /// <summary>Optional content hosted in the center of the title bar.</summary>
        public static readonly DependencyProperty CenterContentProperty =
            DependencyProperty.Register(nameof(CenterContent), typeof(object), typeof(PEWindow),
                new FrameworkPropertyMetadata(null, OnCenterContentChanged));

        /// <summary>
        /// Setting it runs no callback of its own; the layout only reads whether it is null when it
        /// decides whether PART_TitleStatus's width is reserved.
        /// </summary>
        public static readonly DependencyProperty StatusContentProperty =
            DependencyProperty.Register(nameof(StatusContent), typeof(object), typeof(PEWindow),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// When not null, TitleText takes precedence over Window.Title in OnTitleChanged.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(nameof(TitleText), typeof(string), typeof(PEWindow),
                new FrameworkPropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// Written only by OnTitleChanged through this key and IsDirtyKey; outside code can read
        /// both values but cannot set them.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayTitleKey =
            DependencyProperty.RegisterReadOnly(nameof(DisplayTitle), typeof(string), typeof(PEWindow),
                new FrameworkPropertyMetadata(null));

        private static readonly DependencyPropertyKey IsDirtyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsDirty), typeof(bool), typeof(PEWindow),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty DisplayTitleProperty = DisplayTitleKey.DependencyProperty;
        public static readonly DependencyProperty IsDirtyProperty = IsDirtyKey.DependencyProperty;

        /// <summary>Overlay content shown on top of the page.</summary>
        public static readonly DependencyProperty OverlayContentProperty =
            DependencyProperty.Register(nameof(OverlayContent), typeof(object), typeof(PEWindow),
                new FrameworkPropertyMetadata(null));

        /// <summary>Per-window background of the custom title bar.</summary>
        public static readonly DependencyProperty TitleBarBackgroundProperty =
            DependencyProperty.Register(nameof(TitleBarBackground), typeof(System.Windows.Media.Brush), typeof(PEWindow),
                new FrameworkPropertyMetadata((System.Windows.Media.Brush)null));

        /// <summary>
        /// Shared descriptor for Visibility changes on the center content and its panel children;
        /// handlers added through it stay until they are removed explicitly, which
        /// WatchCenterContent does.
        /// </summary>
        private static readonly DependencyPropertyDescriptor VisibilityDescriptor =
            DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(UIElement));

        public string DisplayTitle => (string)GetValue(DisplayTitleProperty);
        public bool IsDirty => (bool)GetValue(IsDirtyProperty);

        /// <summary>
        /// Shared by TitleText and the overridden Title metadata, so a change to either is
        /// recomputed from TitleText first and Title second.
        /// </summary>
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PEWindow window = (PEWindow)d;
            string value = window.TitleText ?? window.Title ?? string.Empty;
            // Example: "Report.txt *" gives IsDirty true and DisplayTitle "Report.txt", because
            // all trailing asterisks are trimmed and then the space before them.
            bool isDirty = value.EndsWith("*");
            window.SetValue(IsDirtyKey, isDirty);
            window.SetValue(DisplayTitleKey, isDirty ? value.TrimEnd('*').TrimEnd() : value);
            window.UpdateTitleBarLayout();
        }

        private static void OnTitleBarLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PEWindow)d).UpdateTitleBarLayout();
        }

        private static void OnCenterContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PEWindow)d).WatchCenterContent();
        }

        /// <summary>
        /// Sets the default style key to this type and adds OnTitleChanged to Window.Title, so
        /// setting the plain Title also updates DisplayTitle and IsDirty.
        /// </summary>
        static PEWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PEWindow), new FrameworkPropertyMetadata(typeof(PEWindow)));
            TitleProperty.OverrideMetadata(typeof(PEWindow),
                new FrameworkPropertyMetadata(string.Empty, OnTitleChanged));
        }

        public PEWindow()
        {
            // A dynamic resource reference, so the window's Style follows the resource keyed by
            // typeof(PEWindow) if that resource is replaced at run time.
            SetResourceReference(StyleProperty, typeof(PEWindow));

            // Custom chrome: handle close/minimize/maximize/restore ourselves.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
                (sender, args) => SystemCommands.CloseWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
                (sender, args) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
                (sender, args) => SystemCommands.MaximizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand,
                (sender, args) => SystemCommands.RestoreWindow(this)));
            // Chooses restore or maximize from the current WindowState, so one caption button can
            // serve both.
            CommandBindings.Add(new CommandBinding(ToggleMaximizeCommand,
                (sender, args) => { if (WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(this); else SystemCommands.MaximizeWindow(this); }));
            // Any size change alters the room for the title and the center, so the layout is
            // recomputed.
            SizeChanged += (sender, args) => UpdateTitleBarLayout();
            // A move may take the window to another monitor; FitMinSizeToScreen only does work
            // when the monitor handle differs from the last one it fitted.
            LocationChanged += (sender, args) => FitMinSizeToScreen();
        }

        /// <summary>Share of the window width preferred for the center content.</summary>
        public double CenterContentWidthRatio
        {
            get => (double)GetValue(CenterContentWidthRatioProperty);
            set => SetValue(CenterContentWidthRatioProperty, value);
        }

        /// <summary>Lower bound for the preferred center width.</summary>
        public double CenterContentMinWidth
        {
            get => (double)GetValue(CenterContentMinWidthProperty);
            set => SetValue(CenterContentMinWidthProperty, value);
        }

        /// <summary>Upper cap so the centered toolbar does not stretch unnecessarily on large windows.</summary>
        public double CenterContentMaxWidth
        {
            get => (double)GetValue(CenterContentMaxWidthProperty);
            set => SetValue(CenterContentMaxWidthProperty, value);
        }

        public object QuickAccessContent { get => GetValue(QuickAccessContentProperty); set => SetValue(QuickAccessContentProperty, value); }
        /// <summary>Content hosted in the title bar center when shown.</summary>
        public object CenterContent { get => GetValue(CenterContentProperty); set => SetValue(CenterContentProperty, value); }
        /// <summary>Status content at the right of the title bar; only counted in the layout if non-null.</summary>
        public object StatusContent { get => GetValue(StatusContentProperty); set => SetValue(StatusContentProperty, value); }
        /// <summary>
        /// Optional override for the shown title; when it is null, Title is used.
        /// </summary>
        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public object OverlayContent { get => GetValue(OverlayContentProperty); set => SetValue(OverlayContentProperty, value); }
        public System.Windows.Media.Brush TitleBarBackground { get => (System.Windows.Media.Brush)GetValue(TitleBarBackgroundProperty); set => SetValue(TitleBarBackgroundProperty, value); }

        /// <summary>
        /// One maximize/restore toggle, handled by the binding that the constructor adds.
        /// </summary>
        public static readonly RoutedCommand ToggleMaximizeCommand =
            new RoutedCommand("ToggleMaximize", typeof(PEWindow));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up by name; any part the template lacks stays null and is
            // skipped by the layout code.
            _root = GetTemplateChild("PART_Root") as FrameworkElement;
            // Runs as soon as _root is known, because a window that was already maximized got no
            // margin from OnStateChanged while _root was null.
            UpdateMaximizedMargin();
            _titleLeft = GetTemplateChild("PART_TitleLeft") as FrameworkElement;
            _titleCenter = GetTemplateChild("PART_TitleCenter") as FrameworkElement;
            _titleRight = GetTemplateChild("PART_TitleRight") as FrameworkElement;
            _titleText = GetTemplateChild("PART_TitleText") as TextBlock;
            _titleStatus = GetTemplateChild("PART_TitleStatus") as FrameworkElement;
            _caption = GetTemplateChild("PART_Caption") as FrameworkElement;
            _dirtyPill = GetTemplateChild("DirtyPill") as FrameworkElement;
            // These widths feed the reserved space, so their size changes retrigger the layout;
            // _titleRight is not watched and contributes only its margins.
            foreach (FrameworkElement element in new[] { _titleLeft, _titleStatus, _caption, _dirtyPill })
            {
                if (element != null) element.SizeChanged += (sender, args) => UpdateTitleBarLayout();
            }
            // Subscribes to the center content and runs the first layout now that the parts exist.
            WatchCenterContent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native handle exists from this point, and the corner request, the monitor lookup
            // and the message hook all need it.
            base.OnSourceInitialized(e);
            WindowCorners.RequestRound(this);

            // First fit for the starting monitor; later fits come from LocationChanged and
            // OnDpiChanged.
            FitMinSizeToScreen();

            // Guard against a user close of the main window while the owned-close guard asks to ignore it.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // Without an HwndSource, no close guard is installed.
            if (source != null) source.AddHook(CloseGuardHook);
        }

        private const int WM_SYSCOMMAND = 0x0112, SC_CLOSE = 0xF060;

        /// <summary>
        /// Returning zero with handled set stops the message before default processing, so the
        /// system close command never reaches the window; all other messages pass through.
        /// </summary>
        private IntPtr CloseGuardHook(IntPtr handle, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The low four bits of the WM_SYSCOMMAND wParam are masked off before comparing with
            // SC_CLOSE. Only the application's main window is guarded, and OwnedCloseGuard is
            // consulted last, so it runs only for a close of that window.
            if (message == WM_SYSCOMMAND
                && (wParam.ToInt64() & 0xFFF0L) == SC_CLOSE
                && Application.Current != null && Application.Current.MainWindow == this
                && OwnedCloseGuard.ShouldIgnoreUserClose())
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Only windows other than the main window call OwnedCloseGuard.MarkClosed, and they do
            // so before the base handler runs; without an Application nothing is reported.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != this)
                OwnedCloseGuard.MarkClosed();
            base.OnClosed(e);
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            // Resetting the remembered monitor forces FitMinSizeToScreen to recompute on the same
            // monitor, because the work area converts to a different number of device-independent
            // units at the new DPI. Cached text widths were measured at the old pixels-per-dip, so
            // they are cleared as well.
            _minSizeMonitor = IntPtr.Zero;
            _measured.Clear();
            FitMinSizeToScreen();
            UpdateTitleBarLayout();
        }

        // Clamps the style's minimum size to the work area of the monitor the window is on.
        private void FitMinSizeToScreen()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Before the handle exists, there is no monitor to ask.
            if (hwnd == IntPtr.Zero) return;
            // The first call saves MinWidth and MinHeight as the style set them, and every later
            // call clamps from that saved value, so moving back to a larger monitor restores the
            // full minimum.
            if (!_styleMinSize.HasValue) _styleMinSize = new Size(MinWidth, MinHeight);

            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // No work is done while the window stays on the monitor it was last fitted for.
            if (monitor == IntPtr.Zero || monitor == _minSizeMonitor) return;
            _minSizeMonitor = monitor;

            MONITORINFO info = new MONITORINFO();
            // cbSize must hold the structure size before GetMonitorInfo fills the structure.
            info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            // The monitor is already remembered at this point, so after a failure that monitor is
            // not tried again until the window leaves it or the DPI changes.
            if (!GetMonitorInfo(monitor, ref info)) return;
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source == null || source.CompositionTarget == null) return;

            // The work area is in physical pixels; MinWidth/MinHeight are device-independent.
            Vector workArea = source.CompositionTarget.TransformFromDevice.Transform(
                new Vector(info.rcWork.Right - info.rcWork.Left, info.rcWork.Bottom - info.rcWork.Top));
            // Example: a style minimum width of 1200 on a work area 1920 pixels wide at 150%
            // scale, which is 1280 units, stays 1200; on a work area 1366 pixels wide at the same
            // scale, about 910.7 units, it drops to that.
            MinWidth = Math.Min(_styleMinSize.Value.Width, Math.Max(0, workArea.X));
            MinHeight = Math.Min(_styleMinSize.Value.Height, Math.Max(0, workArea.Y));
        }

#region Title bar layout

        // Layout by actual widths: the left and right parts are reserved, the title gets a slot that shrinks
        // between them, and the center takes what remains while staying centered.
        // Reserved = own width + its margins + the 16px of the root's horizontal zone.
        private const double TitleSlotWidth = 260;

        /// <summary>
        /// Removes the handlers from the previous center element and its children before
        /// subscribing to the new one, so replacing CenterContent leaves no old handlers. For a
        /// Panel, only the children present at this moment are watched; children added later are
        /// not.
        /// </summary>
        private void WatchCenterContent()
        {
            if (_watchedCenter != null) VisibilityDescriptor.RemoveValueChanged(_watchedCenter, CenterContent_VisibilityChanged);
            foreach (UIElement child in _watchedCenterChildren) VisibilityDescriptor.RemoveValueChanged(child, CenterContent_VisibilityChanged);
            _watchedCenterChildren.Clear();

            _watchedCenter = CenterContent as UIElement;
            if (_watchedCenter != null)
            {
                VisibilityDescriptor.AddValueChanged(_watchedCenter, CenterContent_VisibilityChanged);
                if (_watchedCenter is Panel panel)
                {
                    foreach (UIElement child in panel.Children)
                    {
                        VisibilityDescriptor.AddValueChanged(child, CenterContent_VisibilityChanged);
                        _watchedCenterChildren.Add(child);
                    }
                }
            }

            UpdateTitleBarLayout();
        }

        private void CenterContent_VisibilityChanged(object sender, EventArgs e) => UpdateTitleBarLayout();

        /// <summary>
        /// A Panel counts as shown only while it is visible and at least one child is visible, so a
        /// toolbar whose buttons are all hidden or collapsed gives up its slot, and an empty Panel
        /// counts as not shown.
        /// </summary>
        private bool IsCenterShown()
        {
            if (!(CenterContent is UIElement root) || root.Visibility != Visibility.Visible) return false;
            if (!(root is Panel panel)) return true; // Non-panel content counts as shown.
            foreach (object child in panel.Children)
            {
                if (((UIElement)child).Visibility == Visibility.Visible) return true;
            }
            return false;
        }

        private void UpdateTitleBarLayout()
        {
            // Before the template parts exist, or before the root has a width, there is nothing to
            // lay out.
            if (_root == null || _titleCenter == null || _titleText == null) return;
            double width = _root.ActualWidth;
            if (width <= 0) return;

            // Each side reserves its outer width plus 16. The right side adds up the caption,
            // PART_TitleRight's margins, the dirty pill and, only when StatusContent is set,
            // PART_TitleStatus.
            double leftReserved = OuterWidth(_titleLeft) + 16;
            double rightReserved = OuterWidth(_caption) + 16 + (_titleRight?.Margin.Left ?? 0) + (_titleRight?.Margin.Right ?? 0)
                + OuterWidth(_dirtyPill) + (StatusContent != null ? OuterWidth(_titleStatus) : 0);

            // The title slot shrinks to fit between the reserves, down to 120.
            double titleWidth = Math.Max(120, Math.Min(TitleSlotWidth, width - leftReserved - rightReserved));
            // Title width above: with a root 1000 wide, leftReserved 116 and rightReserved 216,
            // the title gets min(260, 668) = 260; if only 90 were left, it would still get 120.
            double centerWidth = 0;
            if (IsCenterShown())
            {
                double preferred = Math.Max(CenterContentMinWidth, Math.Min(CenterContentMaxWidth, width * CenterContentWidthRatio));
                // centeredWidth keeps the center symmetric about the middle by mirroring the left
                // reserve on both sides; availableWidth mirrors the right reserve plus the title
                // slot in the same way.
                double centeredWidth = width - 2 * leftReserved;
                double availableWidth = width - 2 * (rightReserved + titleWidth);
                // Example with the reserves above and the default ratio: at 1600 wide, preferred
                // 672, centered 1368 and available 648 give a center of 648; at 1000 wide,
                // available is 1000 - 2 × 476 = 48, which is below 120, so the center is hidden.
                centerWidth = Math.Max(0, Math.Min(preferred, Math.Min(centeredWidth, availableWidth)));
                if (centerWidth < 120) centerWidth = 0; // Too narrow to be useful: hide the center.
            }

            SetIfChanged(_titleCenter, FrameworkElement.WidthProperty, centerWidth);
            // Hiding PART_TitleCenter does not feed back into IsCenterShown, which reads the
            // Visibility of CenterContent itself.
            SetIfChanged(_titleCenter, UIElement.VisibilityProperty, centerWidth > 0 ? Visibility.Visible : Visibility.Hidden);
            SetIfChanged(_titleText, FrameworkElement.WidthProperty, titleWidth);
            SetIfChanged(_titleText, TextBlock.TextProperty, FitTitle(DisplayTitle ?? string.Empty, titleWidth));
        }

        /// <summary>
        /// Binary search over how many characters to keep, split between head and tail with the odd
        /// one going to the head, keeping the largest count whose text measures within maxWidth.
        /// Titles shorter than four characters are never shortened, and if not even one kept
        /// character fits, the first character plus the ellipsis is returned anyway.
        /// </summary>
        private string FitTitle(string text, double maxWidth)
        {
            if (text.Length < 4 || Measure(text) <= maxWidth) return text;
            int low = 1, high = text.Length - 1;
            string best = text.Substring(0, 1) + "…";
            while (low <= high)
            {
                // Example: for "Quarterly report.txt", count 7 gives head 4 and tail 3, so the
                // candidate is "Quar…txt".
                int count = (low + high) / 2;
                int head = (count + 1) / 2, tail = count - head;
                // Whitespace next to the ellipsis is trimmed, so a break between words does not
                // leave a space beside it.
                string candidate = text.Substring(0, head).TrimEnd() + "…" + text.Substring(text.Length - tail).TrimStart();
                // A fitting candidate raises the lower bound to try more characters; one that is
                // too wide lowers the upper bound.
                if (Measure(candidate) <= maxWidth) { best = candidate; low = count + 1; } else high = count - 1;
            }
            return best;
        }

        /// <summary>
        /// Collapsed or missing elements count as zero; a Hidden element still counts its width and
        /// margins, because it keeps its layout space.
        /// </summary>
        private static double OuterWidth(FrameworkElement element)
        {
            return element == null || element.Visibility == Visibility.Collapsed ? 0 : element.ActualWidth + element.Margin.Left + element.Margin.Right;
        }

        /// <summary>
        /// Skips writes that change nothing, so this layout pass, which runs on every size change,
        /// does not trigger another layout with identical values. Doubles within half a unit count
        /// as equal, so 260.3 over 260 is not written, while an unset Width of NaN never compares
        /// equal, so the first write always goes through.
        /// </summary>
        private static void SetIfChanged(DependencyObject target, DependencyProperty property, object value)
        {
            object current = target.GetValue(property);
            if (current is double a && value is double b && Math.Abs(a - b) < 0.5) return;
            if (Equals(current, value)) return;
            target.SetValue(property, value);
        }

        /// <summary>
        /// Widths are keyed by the text alone, so cached values hold only for PART_TitleText's
        /// current font and the current DPI; OnDpiChanged clears them. Results are rounded up to
        /// whole units, and once the cache holds more than 2000 entries it is emptied before the
        /// new width is stored.
        /// </summary>
        private double Measure(string text)
        {
            if (_measured.TryGetValue(text, out double width)) return width;
            var formatted = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(_titleText.FontFamily, _titleText.FontStyle, _titleText.FontWeight, _titleText.FontStretch),
                _titleText.FontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            width = Math.Ceiling(formatted.WidthIncludingTrailingWhitespace);
            if (_measured.Count > 2000) _measured.Clear();
            _measured[text] = width;
            return width;
        }

        /// <summary>
        /// Panel children of the current center content that carry visibility handlers, so
        /// WatchCenterContent can remove them later.
        /// </summary>
        private readonly List<UIElement> _watchedCenterChildren = new List<UIElement>();

        /// <summary>
        /// Cache of measured title widths, filled and bounded by Measure.
        /// </summary>
        private readonly Dictionary<string, double> _measured = new Dictionary<string, double>();

#endregion Title bar layout

        protected override void OnStateChanged(EventArgs e)
        {
            // Maximizing or restoring changes whether the root needs the frame inset.
            base.OnStateChanged(e);
            UpdateMaximizedMargin();
        }

        // The window's frame inset in physical pixels, read from the OS: size frame + padded border.
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }
        /// <summary>
        /// Its field order matches the native monitor information structure that GetMonitorInfo
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor; public RECT rcWork; public int dwFlags; }
        [DllImport("user32.dll")] private static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll")] private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        [DllImport("user32.dll")] private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
        private const int SM_CXSIZEFRAME = 32, SM_CXPADDEDBORDER = 92, MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// The minimum size as first read, null until the first fit; _minSizeMonitor is the monitor
        /// that the current minimum was fitted for.
        /// </summary>
        private Size? _styleMinSize;
        private IntPtr _minSizeMonitor;

        /// <summary>While maximized, insets the root by the OS frame so the content stays on the monitor.</summary>
        private void UpdateMaximizedMargin()
        {
            if (_root == null) return; // until the template is applied, OnApplyTemplate resets the margin
            // Any state other than maximized clears the inset.
            if (WindowState != WindowState.Maximized) { _root.Margin = default; return; }

            double dip = 1;
            PresentationSource source = PresentationSource.FromVisual(this);
            // M11 of the from-device transform converts physical pixels to device-independent
            // units; without a source, one pixel counts as one unit.
            if (source != null && source.CompositionTarget != null) dip = source.CompositionTarget.TransformFromDevice.M11;
            // Example: at 150% scale, M11 is about 0.667, so a size frame of 4 plus a padded
            // border of 4 pixels becomes about 5.33 units on every side.
            double px = (GetSystemMetrics(SM_CXSIZEFRAME) + GetSystemMetrics(SM_CXPADDEDBORDER)) * dip;
            _root.Margin = new Thickness(px);
        }
    }
}
