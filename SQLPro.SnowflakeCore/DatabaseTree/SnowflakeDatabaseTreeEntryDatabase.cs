/*
 * Database node for a Snowflake connection. BeginLoadChildEntries runs the query titled
 * DatabaseTree_ListSchemas on a background task and makes one schema node from the first column of
 * each row. The nodes are added to Children on the UI dispatcher; if the query reported an error,
 * a single error node is added instead. hasLoaded and IsLoadingChildEntires keep the node from
 * loading twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SQLPro.Core.Business;

namespace SQLPro.SnowflakeCore.DatabaseTree
{
    /// <summary>
    /// Database node: lists the database's schemas, each with its tables, views and procedures.
    /// </summary>
    public class SnowflakeDatabaseTreeEntryDatabase : SQLProDatabaseTreeEntry
    {
        public string DatabaseName { get; set; }

        public sealed override bool CanHaveChildren => true;

        public override string DisplayName => this.DatabaseName;

        public sealed override string Identifier => this.DatabaseName;

        public sealed override ContextMenu ContextMenu => new ContextMenu()
        {
            Items = { SQLProDatabaseTreeEntry.NewQueryMenuItem,
                        new Separator(),
                    SQLProDatabaseTreeEntry.RefreshMenuItem,
                }
        };

        public override string StyleName => "imageAndLabelTemplate";

        public override string Image => this.PathForImageName("DatabaseTree-Database.png");

        /// <summary>
        /// Set on the UI thread once a load completes. forceReload bypasses it, but a load already
        /// running still blocks a new one.
        /// </summary>
        private bool hasLoaded = false;

        public SnowflakeDatabaseTreeEntryDatabase(SQLProDBC dbc, string databaseName) : base(dbc)
        {
            this.DatabaseName = databaseName;
        }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (this.hasLoaded && !forceReload)
                return;

            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;
            // Children is emptied at once, so the node shows no children while the query runs.
            this.Children.Clear();

            Task.Factory.StartNew(() =>
            {
                var schemaEntries = new List<SnowflakeDatabaseTreeEntrySchema>();
                var error = String.Empty;

                SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    schemaEntries.Clear();

                    // Reset at the start of each run so that an error from an earlier run of the
                    // delegate does not carry over.
                    errorMessage = String.Empty;

                    var sql = this.DBC.QueryLoader.QueryByTitle("DatabaseTree_ListSchemas");
                    var resultSet = client.ExecuteQuery(sql, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        // Every schema node shares this node's DBC. Rows are added in the order
                        // the query returns them, with no sort.
                        schemaEntries.Add(new SnowflakeDatabaseTreeEntrySchema(this.DBC, resultSet.StringForColumnIndex(0)));
                    }
                }, this.DBC, ref error, true, false);

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.hasLoaded = true;

                        // An error replaces the list, and any schemas read before the failure are
                        // dropped.
                        if (!String.IsNullOrEmpty(error))
                        {
                            this.Children.Add(new SQLProErrorTreeEntry(this.DBC, error));
                        }
                        else
                        {
                            foreach (var schemaEntry in schemaEntries)
                                this.Children.Add(schemaEntry);
                        }

                        // Cleared last, on the UI thread, after Children holds the new entries.
                        this.IsLoadingChildEntires = false;
                    })
                );
            }, TaskCreationOptions.LongRunning);
        }
    }
}
