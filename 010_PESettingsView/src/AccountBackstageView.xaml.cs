/*
 * Code-behind that keeps the account form's controls in step with SettingsViewModel. It watches
 * the view model's PropertyChanged and moves that subscription whenever the DataContext changes.
 * Because PasswordBox.Password cannot be bound, the typed password is pushed into EditPassword by
 * hand, and the box is cleared when the view model clears it. Enter moves focus from the username
 * to the password and then starts the login, and the copy button briefly shows a "copied" label.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PESettingsView
{
    /// <summary>
    /// Вкладка „Акаунт“ в Backstage: серийният номер на машината с бутон за копирането му,
    /// под него потребителско име и парола. Пасивна форма над SettingsViewModel — тук върви
    /// само фокус/копиране.
    /// </summary>
    public partial class AccountBackstageView : PETheme.Controls.BackstageItem
    {
        public AccountBackstageView()
        {
            InitializeComponent();
            // The subscription has to follow the DataContext, so the handler always reacts to the
            // view model currently shown.
            DataContextChanged += AccountBackstageView_DataContextChanged;
        }

        private SettingsViewModel ViewModel
        {
            get { return DataContext as SettingsViewModel; }
        }

        private void AccountBackstageView_DataContextChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old context stops a replaced view model from still clearing
            // or focusing fields in this view.
            var oldViewModel = e.OldValue as INotifyPropertyChanged;
            var newViewModel = e.NewValue as INotifyPropertyChanged;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ViewModel is null when the DataContext is not a SettingsViewModel, and then no
            // property change is acted on.
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Изчистената парола трябва да дърпа и визуалния PasswordBox (иначе
            // view-model-ът е изчистен, но в полето остава текст)
            if (e.PropertyName == "EditPassword" && viewModel.EditPassword.Length == 0
                && PasswordBox.Password.Length > 0)
            {
                // Setting Password raises PasswordChanged, which writes an empty EditPassword
                // back; the Length > 0 guard above ends that round trip after one pass.
                PasswordBox.Password = string.Empty;
            }

            if (e.PropertyName == "IsEditingAccount" && viewModel.IsEditingAccount)
            {
                // Focus is deferred to Input priority so the editing panel's visibility binding
                // can update first, because a collapsed TextBox cannot take focus.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UsernameBox.Focus();
                    UsernameBox.SelectAll();
                }), DispatcherPriority.Input);
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The placeholder TextBlock lies under the PasswordBox and is hidden once any
            // character is typed.
            PasswordHint.Visibility = PasswordBox.Password.Length > 0
                ? Visibility.Collapsed
                : Visibility.Visible;
            if (ViewModel != null)
            {
                // Every keystroke is copied into EditPassword, which also makes CanLogin get
                // re-evaluated.
                ViewModel.EditPassword = PasswordBox.Password;
            }
        }

        private void UsernameBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            PasswordBox.Focus();
            // Handled stops the Enter key from being processed further once focus has moved.
            e.Handled = true;
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The same CanLogin gate as the login button's IsEnabled, so Enter cannot log in when
            // the button is disabled.
            if (e.Key != Key.Return || ViewModel == null || !ViewModel.CanLogin)
            {
                return;
            }
            ((ICommand)ViewModel.LoginCommand).Execute(null);
            e.Handled = true;
        }

        private void CopySerialButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is read from the displayed box, so exactly what the user sees is copied.
            string serial = SerialNumberBox.Text;
            if (string.IsNullOrEmpty(serial))
            {
                return;
            }

            try
            {
                Clipboard.SetText(serial);
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // The label is left unchanged, so a failed copy never shows the "copied" feedback.
                return; // клипбордът е временно зает от друго приложение
            }

            CopySerialButton.Content = "Копирано";
            PETheme.Controls.Ui.SetIcon(CopySerialButton, "check");

            // Each click creates its own timer; stopping it in Tick makes it fire once and restore
            // the label after 1.6 seconds.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.6) };
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                CopySerialButton.Content = "Копирай";
                PETheme.Controls.Ui.SetIcon(CopySerialButton, "content_copy");
            };
            timer.Start();
        }
    }
}
