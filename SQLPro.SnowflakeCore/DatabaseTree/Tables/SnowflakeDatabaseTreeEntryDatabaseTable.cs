/*
 * Represents one Snowflake table in the database tree. Its context menu offers a new query, a
 * confirmed drop, a top-rows select, CREATE and DROP scripts, CSV export and refresh, and a
 * double-click runs the same select. Expanding the node runs the column query for the table on a
 * pooled connection off the UI thread. It builds one column entry per distinct column name with a
 * short type summary and posts them back through the dispatcher, sorted by name. The drop goes
 * through a preview dialog and, on success, raises the table-removed notification and shows a
 * toast.
 */
using Jalsanix.Core.Business;
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.SnowflakeCore.Business;
using SQLPro.SnowflakeCore.QueryLoaders.Table;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.Core;

namespace SQLPro.SnowflakeCore.DatabaseTree.Tables
{
    internal class SnowflakeDatabaseTreeEntryDatabaseTable : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeHasDoubleClick, ISQLProDatabaseTreeTableEntry
    {
        /// <summary>
        /// Path parts with the table name last; DisplayName and the column entries' TableName both
        /// take that last part.
        /// </summary>
        public IEnumerable<string> TablePath { get; internal set; }

        public sealed override bool CanHaveChildren => true;

        public sealed override string DisplayName => TablePath.LastOrDefault();

        /// <summary>
        /// A new loader is made on each read; the path is escaped by the connection's escaper and
        /// the query returns at most 1000 rows, which matches the menu header and the double-click.
        /// </summary>
        private SQLProStaticQueryLoader SelectQueryLoader =>
            new SQLProStaticQueryLoader(string.Format("SELECT * FROM {0} LIMIT 1000;",
                this.DBC.Escaper.EscapeTablePath(TablePath)));

        /// <summary>
        /// Built anew on each read, so each loader and preview model captures the current
        /// TablePath.
        /// </summary>
        public sealed override ContextMenu ContextMenu
        {
            get
            {
                var createTableQueryLoader = new SnowflakeScriptCreateTableQueryLoader(this.TablePath);
                var dropTableQueryLoader = new SnowflakeScriptDropTableQueryLoader(this.TablePath);
                var dropAndCreateTableQueryLoader = new SnowflakeScriptDropAndCreateTableQueryLoader(this.TablePath);

                var selectItem = new MenuItem { Header = "Select top 1,000 rows", Command = SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand, CommandParameter = SelectQueryLoader };

                var scriptAsMenuItem = new MenuItem { Header = "Script as" };
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = createTableQueryLoader });
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "DROP", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = dropTableQueryLoader });
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "DROP and CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = dropAndCreateTableQueryLoader });

                var exportMenuItem = new MenuItem { Header = "Export" };
                exportMenuItem.Items.Add(new MenuItem { Header = "CSV", Command = SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand, CommandParameter = TablePath });

                var importMenuItem = new MenuItem { Header = "Import" };
                importMenuItem.Items.Add(new MenuItem { Header = "from CSV", Command = SQLProDatabaseTreeEntryCommands.ImportTableAsCSVCommand, CommandParameter = TablePath });


                // Alter table command
                MenuItem alterTableMenuItem = new MenuItem
                {
                    Header = "Alter...",
                    Command = SQLProDatabaseTreeEntryCommands.AlterTableCommand,
                    CommandParameter = TablePath
                };


                // Table drop command
                var dropTableQuery = new SQLProPreviewQueryModel()
                {
                    QueryLoader = new SnowflakeScriptDropTableQueryLoader(this.TablePath),
                    Title = "Drop table",
                    InformationText = String.Format("Are you sure that you would like to drop the table `{0}`? Once it has been dropped, it cannot be recovered.", String.Join(".", TablePath)),
                    AcceptTitle = "Drop table",
                    ProgressTitle = "Dropping table",
                    DBC = this.DBC,
                    OnQueryExecutedSuccessfully = () =>
                    {
                        // Runs only after the drop query succeeds. It raises the table-removed
                        // notification for this DBC and path, then posts a success toast naming
                        // the dotted path, for example PUBLIC.ORDERS.
                        SQLProNotificationHelper.RaiseTableWasRemoved(DBC, TablePath);
                        ToastNotifications.PostSuccess(string.Format("Table {0} has been dropped.", String.Join(".", TablePath)));
                    }
                };

                MenuItem dropTableMenuItem = new MenuItem
                {
                    Header = "Drop table...",
                    Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand,
                    CommandParameter = dropTableQuery
                };


                var contextMenu = new ContextMenu();

                contextMenu.Items.Add(SQLProDatabaseTreeEntry.NewQueryMenuItem);
                contextMenu.Items.Add(new Separator());
                // The drop item and its separator are left out when the connection has read-only
                // intent; the rest of the menu is the same.
                if (!this.DBC.IsReadOnlyIntent)
                {
                    contextMenu.Items.Add(dropTableMenuItem);
                    contextMenu.Items.Add(new Separator());
                }
                contextMenu.Items.Add(selectItem);
                contextMenu.Items.Add(scriptAsMenuItem);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(exportMenuItem);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(SQLProDatabaseTreeEntry.RefreshMenuItem);

                return contextMenu;
            }
        }

        public sealed override string Identifier
        {
            get
            {
                return this.GetType().Name + "table";
            }
        }

        public sealed override string StyleName => "imageAndLabelTemplate";

        public sealed override string Image => this.PathForImageName("DatabaseTree-Table.png");

        /// <summary>
        /// Keeps the given array as TablePath without copying it.
        /// </summary>
        public SnowflakeDatabaseTreeEntryDatabaseTable(SQLProDBC dbc, string[] tablePath)
            : base(dbc)
        {
            this.TablePath = tablePath;
        }

        /// <summary>
        /// Set when a load finishes, so reopening the node without forceReload keeps the columns
        /// already shown.
        /// </summary>
        private bool hasLoaded = false;

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (this.hasLoaded && !forceReload)
                return;

            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;

            // Cleared on the calling thread before the task starts, so stale columns are not shown
            // during the load.
            this.Children.Clear();

            Task.Factory.StartNew(() =>
            {
                var columnEntries = new List<SnowflakeDatabaseTreeEntryDatabaseTableColumn>();
                var error = String.Empty;

                SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    columnEntries.Clear();

                    errorMessage = String.Empty;

                    // The named query carries an {ESCAPED_TABLE_PATH} placeholder, which is
                    // replaced with the escaped path by plain text substitution.
                    var sql = this.DBC.QueryLoader.QueryByTitle("ColumnsForTable");
                    var escapedTable = SnowflakeEscaper.Instance.EscapeTablePath(TablePath);
                    sql = sql.Replace("{ESCAPED_TABLE_PATH}", escapedTable);

                    // Tracks the names already added; only the first row for each column name
                    // makes an entry, and later rows with the same name are skipped.
                    var columnNames = new List<string>();
                    var databaseResultSet = client.ExecuteQuery(sql, ref errorMessage);
                    while (databaseResultSet.Next(ref errorMessage))
                    {
                        var columnName = databaseResultSet.StringForColumn("name");

                        if (!columnNames.Contains(columnName))
                        {
                            columnNames.Add(columnName);

                            // The details text is built from the primary key flag, the type and
                            // the nullability, then lower-cased: a key column of type NUMBER(38,0)
                            // that is not nullable gives pk, number(38,0), not null.
                            var isPK = databaseResultSet.BoolForColumn("primary key");

                            var additionalData = new List<string>();

                            if (isPK)
                                additionalData.Add("PK");

                            var type = databaseResultSet.StringForColumn("type");
                            additionalData.Add(type);

                            var isNullable = databaseResultSet.BoolForColumn("null?");
                            additionalData.Add(isNullable ? "null" : "not null");

                            // The entry stores only the last path part as its table name.
                            var columnEntry = new SnowflakeDatabaseTreeEntryDatabaseTableColumn(this.DBC, this.TablePath.LastOrDefault(), columnName, String.Join(", ", additionalData).ToLowerInvariant(), isPK);

                            columnEntries.Add(columnEntry);
                        }
                    }
                }, this.DBC, ref error, true, false);

                // Adds the columns on the UI thread, sorted by ColumnName, and then clears the
                // loading flag.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.hasLoaded = true;

                        if (columnEntries != null)
                        {
                            foreach (var columnEntry in columnEntries.OrderBy(column => column.ColumnName))
                                this.Children.Add(columnEntry);
                        }

                        this.IsLoadingChildEntires = false;
                    })
                );
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Double-click runs the same top-1000 select as the context menu, with the clicked element
        /// as the command target.
        /// </summary>
        public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand.Execute(this.SelectQueryLoader, sender as IInputElement);
        }
    }
}
