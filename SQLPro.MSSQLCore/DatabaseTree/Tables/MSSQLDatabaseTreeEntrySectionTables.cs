/*
 * Lists the tables of an MSSQL database as children of a Tables folder. BeginLoadChildEntries
 * clears the children, runs a named table-list query on a background task, and builds one table
 * entry per row. On the dispatcher thread it then either shows an error entry or sorts the tables,
 * default schema first, and adds them. The hasLoaded and IsLoadingChildEntires flags skip repeated
 * loads and overlapping ones. A static table-removed notification, raised by a table's drop
 * command, lets the folder drop that table's entry without reloading.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SQLPro.MSSQLCore.DatabaseTree.Tables
{
    internal class MSSQLDatabaseTreeEntrySectionTables : SQLProDatabaseTreeEntry
    {
        #region Public Properties

        /// <summary>
        /// Does this entry load children
        /// </summary>
        public sealed override bool CanHaveChildren => true;

        /// <summary>
        /// Set after any completed load, including a failed one, so an error entry stays until a
        /// forced reload.
        /// </summary>
        private bool hasLoaded = false;

        #endregion Public Properties

        #region SQLProDatabaseTreeBaseEntry Members

        public override string DisplayName
        {
            get
            {
                return "Tables";
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{this.GetType().Name}Tables";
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
                        SQLProDatabaseTreeEntry.RefreshMenuItem,
                    },
                };
            }
        }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (hasLoaded && !forceReload)
                return;

            // Returns while a load is running, leaving that load's children untouched.
            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;
            this.Children.Clear();

            // We only support MSSQL.
            var mssqlDBC = (MSSQLDatabaseConnectionDetails)DBC;

            // Get the tables.
            Task.Factory.StartNew(() =>
            {
                // Filled on the background thread, then sorted and read only in the dispatcher
                // callback.
                List<MSSQLDatabaseTreeEntryDatabaseTable> tableEntries = new List<MSSQLDatabaseTreeEntryDatabaseTable>();
                var error = string.Empty;

                SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryClientBlock =
                    new SQLProDatabaseConnectionPool.ExecuteQueryBlock((SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Clear our tables
                        tableEntries.Clear();

                        errorMessage = string.Empty;
                        var tablesQuery = this.DBC.QueryLoader.QueryByTitle("DatabaseTree_ListTables");

                        // Inflate the tables.
                        var results = client.ExecuteQuery(tablesQuery,
                            ref errorMessage);

                        // Rows are read by position: schema from column 1 and table name from
                        // column 2.
                        while (results.Next(ref errorMessage))
                        {
                            // 0 is the database name.
                            var schema = results.StringForColumnIndex(1);
                            // A null or empty schema is replaced by the default schema, so such
                            // tables sort into the default-schema group and show their bare name.
                            if (string.IsNullOrEmpty(schema))
                                schema = mssqlDBC.DefaultSchema;
                            var tableName = results.StringForColumnIndex(2);

                            var databaseTableEntry = new MSSQLDatabaseTreeEntryDatabaseTable(this.DBC, schema, tableName);
                            tableEntries.Add(databaseTableEntry);
                        }
                    });

                // Runs the block with allowPooled set to false. Its error text comes back in error
                // for the callback.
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
                            // On error only this entry is added, and tables already read are not
                            // shown.
                            var errorEntry = new SQLProErrorTreeEntry(DBC, error);
                            this.Children.Add(errorEntry);
                        }
                        // Populate.
                        else if (tableEntries != null)
                        {
                            // Sorting happens on the dispatcher thread. SortEntries repoints
                            // tableEntries to a new ordered list before the loop reads it.
                            MSSQLDatabaseTreeEntryDatabaseTable.SortEntries(ref tableEntries, mssqlDBC.DefaultSchema);

                            foreach (var tableEntry in tableEntries)
                            {
                                this.Children.Add(tableEntry);
                            }
                        }

                        // Reset last, so another load can start only after these children are in
                        // place.
                        this.IsLoadingChildEntires = false;

                    });

            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }


        public MSSQLDatabaseTreeEntrySectionTables(SQLProDBC dbc) : base(dbc)
        {
            // Subscribes to the static removal event, and the handler filters by connection.
            SQLProNotificationHelper.OnTableWasRemoved += SQLProNotificationHelper_OnTableWasRemoved;
        }

        private void SQLProNotificationHelper_OnTableWasRemoved(SQLProDBC dbc, IEnumerable<string> tablePath)
        {
            if (!dbc.Equals(DBC))
                return;

            // Finds the first table child whose schema, name path matches the removed path element
            // by element. OfType skips other children, such as an error entry.
            var tableEntry = this.Children.OfType<MSSQLDatabaseTreeEntryDatabaseTable>()
                .Where(t => t.TablePath.SequenceEqual(tablePath))
                .FirstOrDefault();

            if (null != tableEntry)
                this.Children.Remove(tableEntry);
        }

        public override string StyleName => "imageAndLabelTemplate";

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
