/*
 * Shows a modal "please wait" window while an action runs in the background and closes it when
 * the action ends. Run returns only then, so the caller reads the action's results right after
 * the call; an exception of the action is thrown again from Run.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PETheme.Controls;

namespace PECommon.Services
{
    public static class AwaitDialog
    {
        public static void Run(string title, string text, Action action)
        {
            var content = new StackPanel { Margin = new Thickness(22, 18, 22, 20) };
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            content.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 12, 0, 0) });

            var dialog = new DialogWindow
            {
                Header = title,
                Content = content,
                Width = 380,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                CanClose = false
            };

            Exception error = null;
            bool done = false;

            // The window can't be closed by the user while the action runs.
            dialog.Closing += (sender, e) => e.Cancel = !done;
            dialog.ContentRendered += async (sender, e) =>
            {
                try
                {
                    await Task.Run(action);
                }
                catch (Exception exception)
                {
                    error = exception;
                }

                done = true;
                dialog.Close();
            };

            dialog.ShowDialog();

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
