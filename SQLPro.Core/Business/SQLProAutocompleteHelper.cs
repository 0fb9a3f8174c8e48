/*
 * Base of each engine's autocomplete words: keywords and functions of the engine, and the schemas,
 * tables and columns of a connection, which DoLoadAutocomplete reads from the server. Loading runs
 * off the calling thread; OnAutocompleteLoaded is raised on the thread that began it (the UI
 * thread, where the editor takes the words) once the words are in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalsanix.Core;
using SQLPro.Core.Favorites;

namespace SQLPro.Core.Business
{
    public abstract class SQLProAutocompleteHelper
    {
        /// <summary>
        /// The connection the words are read from; null for a helper that only gives keywords.
        /// </summary>
        protected SQLProDBC dbc;

        private readonly object loadingLock = new object();
        private bool isLoading;

        public event AutocompleteLoaded OnAutocompleteLoaded;

        public SQLProAutocompleteHelper(SQLProDBC dbc)
        {
            this.dbc = dbc;
        }

        public abstract IEnumerable<string> AllKeywords();
        public abstract IEnumerable<string> AllFunctions();
        public abstract IEnumerable<string> AllSchemas();
        public abstract IEnumerable<string> AllTables();
        public abstract IEnumerable<string> AllColumns();

        /// <summary>
        /// The saved favourites as name and query.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> AllFavorites()
        {
            return SQLProFavoriteQueryManager.Instance.FavoritesList;
        }

        /// <summary>
        /// Reads the connection's schemas, tables and columns; runs off the UI thread.
        /// </summary>
        protected abstract void DoLoadAutocomplete();

        /// <summary>
        /// Starts loading unless a load is already under way; either way OnAutocompleteLoaded is
        /// raised when the load ends.
        /// </summary>
        public void BeginLoadingAutocomplete()
        {
            lock (loadingLock)
            {
                if (isLoading)
                    return;

                isLoading = true;
            }

            SynchronizationContext callerContext = SynchronizationContext.Current;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    DoLoadAutocomplete();
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("Failed to load autocomplete entries.", e);
                }

                lock (loadingLock)
                {
                    isLoading = false;
                }

                if (null == callerContext)
                    OnAutocompleteLoaded?.Invoke(this);
                else
                    callerContext.Post(state => OnAutocompleteLoaded?.Invoke(this), null);
            }, TaskCreationOptions.LongRunning);
        }
    }
}
