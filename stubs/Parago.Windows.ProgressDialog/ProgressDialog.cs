/*
 * Stands in for Parago.Windows.ProgressDialog, a WPF progress dialog not served on NuGet. Only
 * Execute(owner, label, operation) is here: it runs the operation on a worker thread and shows a
 * plain modal wait window (the label over an endless progress bar) until the operation ends. The
 * user cannot close the window meanwhile. An exception thrown by the operation is thrown again to
 * the caller once the window has closed.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Parago.Windows
{
    public class ProgressDialog : Window
    {
        private bool finished;

        private ProgressDialog(Window owner, string label)
        {
            this.Owner = owner;
            this.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.Title = label;

            var panel = new StackPanel() { Margin = new Thickness(20), MinWidth = 260 };
            panel.Children.Add(new TextBlock() { Text = label, Margin = new Thickness(0, 0, 0, 10) });
            panel.Children.Add(new ProgressBar() { IsIndeterminate = true, Height = 16 });
            this.Content = panel;

            this.Closing += (sender, e) => e.Cancel = !this.finished;
        }

        public static void Execute(Window owner, string label, Action operation)
        {
            var dialog = new ProgressDialog(owner, label);
            Exception error = null;

            dialog.ContentRendered += (sender, e) =>
            {
                Task.Run(operation).ContinueWith(task =>
                {
                    error = task.Exception?.InnerException;
                    dialog.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        dialog.finished = true;
                        dialog.Close();
                    }));
                });
            };

            dialog.ShowDialog();

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
