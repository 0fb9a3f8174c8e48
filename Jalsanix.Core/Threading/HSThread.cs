/*
 * Gives static helpers that run an action on a BackgroundWorker, queue it onto the application's
 * dispatcher, or run it on the calling thread's dispatcher after a delay.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Jalsanix.Core.Threading
{
    public class HSThread
    {
        public static void RunOnBackgroundThread(Action task)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate { task(); };
            worker.RunWorkerAsync();
        }

        public static void RunOnMainThread(Action task)
        {
            // BeginInvoke returns at once, even with Send priority, so the action runs later and
            // never inline in the caller.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new SendOrPostCallback(delegate { task(); }), null);
        }

        public static void RunAfter(TimeSpan timespan, Action fn)
        {
            // The dispatcher is captured on the calling thread, so fn later runs on that thread.
            // The sleep blocks a thread-pool thread for the whole timespan.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var task = new System.Threading.Tasks.Task(() => {
                Thread.Sleep(timespan);
                dispatcher.BeginInvoke(fn);
            });
            task.Start();
        }
    }
}
