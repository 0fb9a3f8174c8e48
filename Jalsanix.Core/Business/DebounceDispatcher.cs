using System;
using System.Windows.Threading;

namespace Jalsanix.Core.Business
{
    /// <summary>
    /// Runs an action on the current dispatcher once calls have stopped coming for the given time:
    /// each call to Debounce starts the wait again.
    /// </summary>
    public class DebounceDispatcher
    {
        private DispatcherTimer timer;

        public void Debounce(TimeSpan interval, Action<object> action, object param, DispatcherPriority priority)
        {
            Cancel();
            timer = new DispatcherTimer(interval, priority,
                delegate (object sender, EventArgs e)
                {
                    Cancel();
                    action(param);
                },
                Dispatcher.CurrentDispatcher);
            timer.Start();
        }

        public void Cancel()
        {
            timer?.Stop();
            timer = null;
        }
    }
}
