using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A modal window with a message that stays while an action runs in the background; with a
    /// cancellation source it has a Cancel button that cancels it.
    /// </summary>
    public class WindowModalPleaseWait : Window
    {
        private bool _done;

        public WindowModalPleaseWait(Window owner, string message, CancellationTokenSource cancellation = null)
        {
            Owner = owner;
            Title = "Please wait";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16, MinWidth = 250 });
            if (cancellation != null)
            {
                var cancel = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (s, e) =>
                {
                    cancellation.Cancel();
                    cancel.IsEnabled = false;
                };
                panel.Children.Add(cancel);
            }
            Content = panel;
        }

        /// <summary>
        /// Runs the action in the background while the window is shown, and returns when it is
        /// done; an exception of the action is thrown here.
        /// </summary>
        public void doAction(Action action)
        {
            Exception error = null;
            Loaded += async (s, e) =>
            {
                try
                {
                    await Task.Run(action);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                _done = true;
                Close();
            };
            ShowDialog();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The operator cannot close the window while the action runs.
            e.Cancel = !_done;
            base.OnClosing(e);
        }
    }
}
