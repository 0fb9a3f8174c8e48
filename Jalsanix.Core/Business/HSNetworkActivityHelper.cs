/*
 * Shows that network work is under way: while at least one caller has made the indicator visible
 * and not yet hidden it again, the program's cursor shows the busy-in-background arrow.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Jalsanix.Core.Business
{
    public static class HSNetworkActivityHelper
    {
        private static int activityCount;

        // Without a WPF application (a console host) there is no cursor to change.
        private static readonly Lazy<bool> hasCursor = new Lazy<bool>(() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"));

        public static void SetNetworkActivityIndicatorVisible(bool visible)
        {
            int count = visible ? Interlocked.Increment(ref activityCount) : Interlocked.Decrement(ref activityCount);

            if (hasCursor.Value)
                UpdateCursor(count > 0);
        }

        private static void UpdateCursor(bool busy)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.OverrideCursor = busy ? Cursors.AppStarting : null;
            }));
        }
    }
}
