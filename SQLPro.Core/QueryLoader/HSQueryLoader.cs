/*
 * Base of the objects that produce a query for display or running, such as a table's CREATE
 * script. PerformLoadQuery builds the text, which may take server round trips, so
 * BeginLoadingQuery runs it off the calling thread and calls back on the thread that began it
 * (the UI thread, when a window asks): loaded with the text, or failed with the reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalsanix.Core;
using SQLPro.Core.Business;

namespace SQLPro.Core.QueryLoader
{
    public abstract class HSQueryLoader
    {
        protected abstract string PerformLoadQuery(SQLProDBC dbc);

        public void BeginLoadingQuery(SQLProDBC dbc, Action<string> loaded, Action<string> failed)
        {
            SynchronizationContext callerContext = SynchronizationContext.Current;

            Task.Factory.StartNew(() =>
            {
                string loadedQuery = null;
                string failureMessage = null;

                try
                {
                    loadedQuery = PerformLoadQuery(dbc);
                }
                catch (Exception e)
                {
                    HSLogHelper.LogError("Failed to load query.", e);
                    failureMessage = e.Message;
                }

                Action callback = () =>
                {
                    if (null == failureMessage)
                        loaded?.Invoke(loadedQuery);
                    else
                        failed?.Invoke(failureMessage);
                };

                if (null == callerContext)
                    callback();
                else
                    callerContext.Post(state => callback(), null);
            }, TaskCreationOptions.LongRunning);
        }
    }
}
