/*
 * Lets the text of a PasswordBox be bound through a Password attached property, since
 * PasswordBox.Password itself cannot be a binding target. Setting Attach to true hooks
 * PasswordChanged, which copies each edit into Password, and setting Password from a binding
 * writes into the box. The IsUpdating flag marks the first direction, so the change callback does
 * not write the same text back into the box. The callback also unhooks PasswordChanged during its
 * own write, so that write does not echo back into the property.
 */
using System.Windows;
using System.Windows.Controls;

namespace PECommon.PropertyExtensions
{
    /// <summary>
    /// Provides attached properties for binding in XAML.
    /// </summary>
    public static class PasswordPropertyExtension
    {
        /// <summary>
        /// The default is an empty string. The metadata sets no two-way flag, so a binding that
        /// must receive typed text needs Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(PasswordPropertyExtension), new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(bool),
          typeof(PasswordPropertyExtension), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Per-box flag, false by default and true only while PasswordChanged is pushing the typed
        /// text.
        /// </summary>
        public static readonly DependencyProperty IsUpdatingProperty =
          DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordPropertyExtension));


        public static void SetAttach(DependencyObject dependencyProperty, bool value)
        {
            dependencyProperty.SetValue(AttachProperty, value);

        }
        /// <summary>
        /// Gets a value indicating whether the attached behavior should handle the PasswordChanged event of the PasswordBox.
        /// </summary>
        /// <param name="dependencyProperty">The DependencyObject on which the property is attached.</param>
        /// <returns>True if the PasswordChange event is handled; false otherwise.</returns>
        public static bool GetAttach(DependencyObject dependencyProperty)
        {
            return (bool)dependencyProperty.GetValue(AttachProperty);
        }

        /// <summary>
        /// Gets the value of  <see cref="PasswordProperty"/>.
        /// </summary>
        /// <param name="dependencyProperty">The DependencyObject from which the property value is read.</param>
        /// <returns>The property value.</returns>
        public static string GetPassword(DependencyObject dependencyProperty)
        {
            return (string)dependencyProperty.GetValue(PasswordProperty);
        }

        /// <summary>
        /// Sets the value of  PasswordProperty.
        /// </summary>
        /// <param name="dependencyProperty">The DependencyObject on which the value is set.</param>
        /// <param name="value">The property value.</param>
        public static void SetPassword(DependencyObject dependencyProperty, string value)
        {
            dependencyProperty.SetValue(PasswordProperty, value);
        }



        private static bool GetIsUpdating(DependencyObject dependencyProperty)
        {
            return (bool)dependencyProperty.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dependencyProperty, bool value)
        {
            dependencyProperty.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Removing before adding keeps at most one subscription, and the handler is off while
            // Password is assigned below.
            passwordBox.PasswordChanged -= PasswordChanged;

            // Skipped when the change came from the box itself, which avoids resetting the text
            // the user is typing.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            // The handler is re-added here whatever Attach says, so any change to Password leaves
            // the box hooked.
            passwordBox.PasswordChanged += PasswordChanged;
        }


        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox == null)
                return;

            // Unhooks on a change from true to false and hooks on a change from false to true;
            // removing a handler that was never added has no effect.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // The flag is raised around SetPassword so that OnPasswordPropertyChanged knows the
            // value already matches the box.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }

    }

}
