/*
 * A themed WPF window base for dialogs whose DialogResult works whether the window is shown
 * modally or modelessly. ShowDialog turns a flag on for the whole modal loop. While that flag is
 * on, the DialogResult property, OnClosed and the Closed event read the result from the base
 * Window, and otherwise from a private copy. Every close arms OwnedCloseGuard, and the constructor
 * uses the loaded main window as owner, or centers on the screen when there is none.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// Прозорец с темата на приложението за диалози: заглавие, подзаглавие, икона,
    /// съдържание и долна лента (Footer). Центрира се върху главния прозорец и няма
    /// знак в лентата на задачите. Резултатът се чете през DialogResult, а събитието
    /// Closed подава резултата и въведения текст.
    /// </summary>
    public class DialogWindow : Window
    {
        /// <summary>
        /// True only while ShowDialog is running; it decides whether DialogResult goes through the
        /// base Window or through the private copy.
        /// </summary>
        private bool _isModal;
        /// <summary>
        /// Private copy written on every DialogResult set, so the value is still there after
        /// ShowDialog has returned and the flag has been cleared.
        /// </summary>
        private bool? _dialogResult;

        /// <summary>
        /// Header accepts any content; when it is a string, OnHeaderChanged also copies it into
        /// Title.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty SubtitleProperty;
        public static readonly DependencyProperty IconKindProperty;
        public static readonly DependencyProperty FooterProperty;
        /// <summary>
        /// CanClose defaults to true and gates the Escape key in OnKeyDown; the two Hide flags also
        /// default to true and are not read anywhere in this class.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty;
        public static readonly DependencyProperty HideMinimizeButtonProperty;
        public static readonly DependencyProperty HideMaximizeButtonProperty;

        /// <summary>Заоблява ъглите на прозореца.</summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowCorners.RequestRound(this);
        }

        static DialogWindow()
        {
            HeaderProperty = DependencyProperty.Register(
                nameof(Header), typeof(object), typeof(DialogWindow),
                new FrameworkPropertyMetadata(null, OnHeaderChanged));
            SubtitleProperty = DependencyProperty.Register(
                nameof(Subtitle), typeof(string), typeof(DialogWindow),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));
            IconKindProperty = DependencyProperty.Register(
                nameof(IconKind), typeof(string), typeof(DialogWindow),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));
            FooterProperty = DependencyProperty.Register(
                nameof(Footer), typeof(object), typeof(DialogWindow),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));
            CanCloseProperty = DependencyProperty.Register(
                nameof(CanClose), typeof(bool), typeof(DialogWindow),
                new FrameworkPropertyMetadata(true, null));
            HideMinimizeButtonProperty = DependencyProperty.Register(
                nameof(HideMinimizeButton), typeof(bool), typeof(DialogWindow),
                new FrameworkPropertyMetadata(true, null));
            HideMaximizeButtonProperty = DependencyProperty.Register(
                nameof(HideMaximizeButton), typeof(bool), typeof(DialogWindow),
                new FrameworkPropertyMetadata(true, null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow),
                new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        public DialogWindow()
        {
            // Стилът се взима по ключа на този тип и за наследниците.
            SetResourceReference(StyleProperty, typeof(DialogWindow));

            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Routes the caption button commands to this window, so a template's close, maximize,
            // restore and minimize buttons work; the close command goes through Close and so
            // reaches OnClosed.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
                (d, e) => Close()));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
                (d, e) => SystemCommands.MaximizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand,
                (d, e) => SystemCommands.RestoreWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
                (d, e) => SystemCommands.MinimizeWindow(this)));

            var app = Application.Current;
            // The IsLoaded check keeps a main window that has not been shown yet from becoming
            // Owner, which WPF rejects, and the self check stops the main window from owning
            // itself.
            if (app != null && app.MainWindow != null && app.MainWindow != this && app.MainWindow.IsLoaded)
            {
                Owner = app.MainWindow;
            }
            else
            {
                // Няма зареден главен прозорец, върху който да се центрира
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public string IconKind
        {
            get { return (string)GetValue(IconKindProperty); }
            set { SetValue(IconKindProperty, value); }
        }

        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public bool CanClose
        {
            get { return (bool)GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        public bool HideMinimizeButton
        {
            get { return (bool)GetValue(HideMinimizeButtonProperty); }
            set { SetValue(HideMinimizeButtonProperty, value); }
        }

        public bool HideMaximizeButton
        {
            get { return (bool)GetValue(HideMaximizeButtonProperty); }
            set { SetValue(HideMaximizeButtonProperty, value); }
        }

        /// <summary>Текстът от полето за въвеждане при диалог с поле (Prompt).</summary>
        public string PromptResult { get; set; }

        /// <summary>
        /// При модален показ минава през DialogResult на Window; иначе стойността се
        /// пази локално, а видимият прозорец се затваря.
        /// </summary>
        public new bool? DialogResult
        {
            // After ShowDialog returns the flag is off, so callers such as MessageDialog.Confirm
            // read the private copy; a window closed without any set reads null.
            get { return _isModal ? base.DialogResult : _dialogResult; }
            set
            {
                _dialogResult = value;
                if (_isModal)
                {
                    // Setting Window.DialogResult closes a modal window, and WPF allows it only
                    // while ShowDialog is running, which is why the flag gates this call.
                    base.DialogResult = value;
                }
                else if (IsVisible)
                {
                    // A modeless window also closes when a result is set, to match the modal
                    // behaviour; a hidden window just keeps the value.
                    Close();
                }
            }
        }

        public event EventHandler<WindowClosedEventArgs> Closed;

        /// <summary>Показва прозореца модално; докато трае показът, DialogResult минава през Window.</summary>
        public new bool? ShowDialog()
        {
            _isModal = true;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                // Cleared in finally, so even if the modal loop throws, later reads still go to
                // the private copy.
                _isModal = false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Runs after the base handler, so a control that already handled Escape takes
            // priority; when CanClose is false, Escape does nothing here.
            if (!e.Handled && e.Key == Key.Escape && CanClose)
            {
                e.Handled = true;
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Armed on every close, modal or not, so a click that lands on the window beneath
            // right afterwards can be filtered by ShouldIgnoreUserClose.
            OwnedCloseGuard.MarkClosed();

            // Резултатът се взима преди базовото затваряне.
            var result = _isModal ? base.DialogResult : _dialogResult;

            base.OnClosed(e);

            // Copying the handler to a local before the null check means a handler removed on
            // another thread cannot cause a call through null.
            var handler = Closed;
            if (handler != null)
                handler(this, new WindowClosedEventArgs(result, PromptResult));
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (DialogWindow)d;
            // Headers that are not strings, such as a visual element, leave Title unchanged.
            if (e.NewValue is string)
                window.Title = (string)e.NewValue;
        }
    }
}
