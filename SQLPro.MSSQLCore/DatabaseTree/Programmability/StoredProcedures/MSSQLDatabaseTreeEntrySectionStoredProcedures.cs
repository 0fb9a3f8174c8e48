/*
 * Lists the non-system stored procedures of an MSSQL database as children of a Stored Procedures
 * folder. BeginLoadChildEntries clears the children and runs a named query on a background task
 * through the connection pool. It builds one procedure entry per row and hands the list back to
 * the dispatcher thread. There, either an error entry or the procedure entries are added, and the
 * loading flag is reset. The hasLoaded and IsLoadingChildEntires flags skip repeated loads and
 * keep two loads from overlapping. A static removal notification lets the folder drop a procedure
 * entry without reloading.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SQLPro.MSSQLCore.DatabaseTree.Programmability.StoredProcedures
{
    public class MSSQLDatabaseTreeEntrySectionStoredProcedures : SQLProDatabaseTreeEntry
    {
        #region Public Properties

        /// <summary>
        /// Does this entry load children
        /// </summary>
        public sealed override bool CanHaveChildren => true;

        /// <summary>
        /// Set only after a load completes, whether it succeeded or not. Once it is true, later
        /// loads are skipped unless forceReload is passed, so an error entry stays until a refresh.
        /// </summary>
        private bool hasLoaded = false;

        #endregion Public Properties

        #region SQLProDatabaseTreeBaseEntry Members

        public override string DisplayName
        {
            get
            {
                return "Stored Procedures";
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{this.GetType().Name}StoredProcedures";
            }
        }

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu()
                {
                    Items =
                    {
                        SQLProDatabaseTreeEntry.NewQueryMenuItem,
                        new Separator(),
                        RefreshMenuItem,
                    },
                };
            }
        }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (hasLoaded && !forceReload)
                return;

            // While a load is in flight, a second call returns here without clearing the children
            // that the first load is about to fill.
            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;
            // Cleared on the calling thread before the background task starts, so the folder is
            // empty while the query runs.
            this.Children.Clear();

            // We only support MSSQL.
            var mssqlDBC = (MSSQLDatabaseConnectionDetails)DBC;

            // Get the stored procedures.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Filled on the background thread and read only in the dispatcher callback, after
                // ExecuteQuery has returned.
                List<MSSQLDatabaseTreeEntryStoredProcedure> entries = new List<MSSQLDatabaseTreeEntryStoredProcedure>();
                var error = string.Empty;

                SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryClientBlock =
                    new SQLProDatabaseConnectionPool.ExecuteQueryBlock((SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Clear our entries
                        entries.Clear();

                        // The query text comes from the connection's query loader by title. Column
                        // 0 of each row is read as the schema and column 1 as the procedure name.
                        var query = this.DBC.QueryLoader.QueryByTitle("List_StoredProceduresInDatabase_NonSystem");

                        // Inflate the stored procedures.
                        var results = client.ExecuteQuery(query,
                            ref errorMessage);

                        while (results.Next(ref errorMessage))
                        {
                            var schema = results.StringForColumnIndex(0);
                            // A null or empty schema falls back to the connection's default
                            // schema, so every path has two parts. For example, ("", "GetOrders")
                            // becomes (DefaultSchema, "GetOrders").
                            if (string.IsNullOrEmpty(schema))
                                schema = mssqlDBC.DefaultSchema;
                            var name = results.StringForColumnIndex(1);

                            var entry = new MSSQLDatabaseTreeEntryStoredProcedure(this.DBC, new string[] { schema, name });
                            entries.Add(entry);
                        }
                    });

                // Runs the block with allowPooled set to false. The error text it reports comes
                // back in error and is checked in the callback below.
                SQLProDatabaseConnectionPool.ExecuteQuery(
                    executeQueryClientBlock,
                    this.DBC,
                    ref error,
                    allowPooled: false);

                // Done, update children now.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    (Action)delegate ()
                    {
                        hasLoaded = true;
                        // An error?
                        if (!string.IsNullOrEmpty(error))
                        {
                            // On error only this entry is shown, and any procedure rows already
                            // read are not added.
                            var errorEntry = new SQLProErrorTreeEntry(DBC, error);
                            this.Children.Add(errorEntry);
                        }
                        // Populate.
                        else if (entries != null)
                        {
                            foreach (var entry in entries)
                            {
                                this.Children.Add(entry);
                            }
                        }

                        // Reset last, on the dispatcher thread, so a new load cannot start until
                        // this load's children are in place.
                        this.IsLoadingChildEntires = false;

                    });

            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public MSSQLDatabaseTreeEntrySectionStoredProcedures(SQLProDBC dbc) : base(dbc)
        {
            // Subscribes to a static notification, so each instance hears removals for every
            // connection and filters them in the handler.
            SQLProNotificationHelper.OnProcedureWasRemoved += SQLProNotificationHelper_OnProcedureWasRemoved;
        }

        private void SQLProNotificationHelper_OnProcedureWasRemoved(SQLProDBC dbc, IEnumerable<string> procedurePath)
        {
            // Removals reported for a different connection are ignored.
            if (!dbc.Equals(DBC))
                return;

            // Compares the two-part path element by element with ordinal string equality, so both
            // schema and name must match. Only the first matching entry is removed.
            var procedure = this.Children.OfType<MSSQLDatabaseTreeEntryStoredProcedure>()
                .Where(p => p.ProcedurePath.SequenceEqual(procedurePath))
                .FirstOrDefault();

            if (null != procedure)
                this.Children.Remove(procedure);
        }


        /// <summary>
        /// Specify the template to use.
        /// imageAndLabelWithNewQuery
        /// imageAndLabelTemplate
        /// imageAndLabelTemplateWithNewQuery
        /// </summary>
        public override string StyleName => "imageAndLabelTemplate";

        /// <summary>
        /// The image to use
        /// </summary>
        public override string Image
        {
            get
            {
                return PathForImageName("DatabaseTree-Folder.png");
            }
        }
        #endregion SQLProDatabaseTreeBaseEntry Members
    }
}
