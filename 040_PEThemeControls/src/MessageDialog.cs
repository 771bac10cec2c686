/*
 * Builds message, yes/no and text-entry dialogs in code on top of DialogWindow, and three static
 * helpers show them modally. The content is the message text plus an optional text box. The Footer
 * holds an optional cancel button and a primary OK button, and both set DialogResult, which closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.Controls
{
    /// <summary>
    /// Съдържанието в DialogWindow - съобщение, въпрос или поле за въвеждане, с по един
    /// или два бутона в Footer.
    /// </summary>
    public class MessageDialog : DialogWindow
    {
        /// <summary>
        /// Null unless the dialog was built with an input field; the OK handler checks it to decide
        /// whether to copy the text.
        /// </summary>
        private readonly TextBox _input;

        private MessageDialog(string header, string message, string iconKind, string okText, string cancelText,
                              bool withInput, string defaultText)
        {
            Header = string.IsNullOrEmpty(header) ? "Project Estimator" : header;
            IconKind = iconKind;
            SizeToContent = SizeToContent.Height;
            Width = 460;
            ResizeMode = ResizeMode.NoResize;

            var content = new StackPanel { Margin = new Thickness(22, 18, 22, 20) };

            content.Children.Add(new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            });

            if (withInput)
            {
                _input = new TextBox
                {
                    Text = defaultText ?? string.Empty,
                    MinHeight = 36,
                    Margin = new Thickness(0, 14, 0, 0)
                };
                content.Children.Add(_input);
                // Focus and select-all wait for Loaded, so typing straight away replaces the
                // default text.
                Loaded += (d, e) => {
                    _input.Focus();
                    _input.SelectAll();
                };
            }

            Content = content;

            var footer = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

            if (cancelText != null)
            {
                var cancel = new Button { Content = cancelText, MinWidth = 90, IsCancel = true, Margin = new Thickness(0, 0, 8, 0) };
                // Writes false through DialogWindow.DialogResult, so the value survives after
                // ShowDialog returns.
                cancel.Click += (d, e) => { DialogResult = false; };
                footer.Children.Add(cancel);
            }

            var ok = new Button { Content = okText, MinWidth = 90, IsDefault = true };
            ok.SetResourceReference(StyleProperty, "PE.Button.Primary");
            ok.Click += (d, e) => {
                // PromptResult must be set before DialogResult, because setting DialogResult
                // closes the window and OnClosed passes PromptResult to Closed handlers.
                if (_input != null)
                    PromptResult = _input.Text;
                DialogResult = true;
            };
            footer.Children.Add(ok);

            Footer = footer;

            // With no cancel button, as in Alert, the single OK button takes focus when the window
            // loads.
            if (cancelText == null)
                Loaded += (d, e) => ok.Focus();
        }

        public static void Alert(string message, string header)
        {
            new MessageDialog(header, message, "info", "OK", null, false, null).ShowDialog();
        }

        /// <summary>true при потвърждение, false при Не, null при затваряне с кръста.</summary>
        public static bool? Confirm(string message, string header)
        {
            var dialog = new MessageDialog(header, message, "help", "Да", "Не", false, null);
            dialog.ShowDialog();
            // This is read after ShowDialog returns, so it is DialogWindow's stored copy: true
            // from Да, false from Не, and null when the window closes without either button.
            return dialog.DialogResult;
        }

        /// <summary>Въведения текст при OK, null при отказ или затваряне с кръста.</summary>
        public static string Prompt(string message, string header, string defaultText = null)
        {
            var dialog = new MessageDialog(header, message, "edit", "OK", "Откажи", true, defaultText);
            dialog.ShowDialog();
            // Example: OK sets true and returns the text, even when it is an empty string; Откажи
            // sets false, any other close leaves null, and both of those return null.
            if (dialog.DialogResult != true)
                return null;
            return dialog.PromptResult;
        }
    }
}
