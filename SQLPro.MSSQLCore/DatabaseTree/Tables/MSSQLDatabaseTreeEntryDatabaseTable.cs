/*
 * Models one MSSQL table in the database tree, identified by schema and name. Its context menu is
 * rebuilt on each read. It offers a top-1,000 select, CREATE and DROP scripts, and CSV export.
 * Unless the connection has read-only intent, it also offers a confirmed drop that raises a
 * table-removed notification on success. Expanding the table runs a columns query on a background
 * task, turns each row into a column entry with a detail string, and adds the entries on the
 * dispatcher thread. CompareTo and SortEntries both put the default schema first, then order by
 * schema and name.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.MSSQLCore.Business;
using SQLPro.MSSQLCore.QueryLoaders.Table;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SQLPro.MSSQLCore.DatabaseTree.Tables
{
    internal class MSSQLDatabaseTreeEntryDatabaseTable : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeHasDoubleClick, ISQLProDatabaseTreeTableEntry
    {
        #region Public Properties

        /// <summary>
        /// Does this entry load children
        /// </summary>
        public sealed override bool CanHaveChildren => true;

        /// <summary>
        /// The table schema
        /// </summary>
        public string TableSchema { get; internal set; }

        /// <summary>
        /// The table name
        /// </summary>
        public string TableName { get; internal set; }

        /// <summary>
        /// Becomes true after the first completed column load. Later calls reload only when
        /// forceReload is passed.
        /// </summary>
        private bool hasLoaded = false;

        /// <summary>
        /// A new loader is built on each read from the current schema and name, both passed through
        /// the MSSQL escaper. For example, schema dbo and table Orders give a SELECT TOP 1000 over
        /// the escaped dbo/Orders path.
        /// </summary>
        private SQLProStaticQueryLoader SelectQueryLoader
        {
            get
            {
                return new SQLProStaticQueryLoader($"SELECT TOP 1000 * FROM {MSSQLEscaper.Instance.EscapeTablePath(TableSchema, TableName)};");
            }
        }

        #endregion Public Properties

        #region SQLProDatabaseTreeBaseEntry Members
        public override sealed string DisplayName
        {
            get
            {
                // Tables in the default schema show only their name, and all others show
                // schema.name. The match is exact and case-sensitive. For example, with default
                // schema dbo, (dbo, Orders) shows Orders and (sales, Orders) shows sales.Orders.
                var mssqlDBC = (MSSQLDatabaseConnectionDetails)DBC;

                if (mssqlDBC != null && mssqlDBC.DefaultSchema.Equals(this.TableSchema))
                    return TableName;
                else
                    return $"{TableSchema}.{TableName}";
            }
        }

        public sealed override ContextMenu ContextMenu

        {
            get
            {
                // Each script loader receives the same two-part path. The menu items carry the
                // loaders as command parameters and run nothing until an item is chosen.
                var createTableQueryLoader = new MSSQLScriptCreateTableQueryLoader(new string[] { TableSchema, TableName });
                var dropTableQueryLoader = new MSSQLScriptDropTableQueryLoader(new string[] { TableSchema, TableName });
                var dropAndCreateTableQueryLoader = new MSSQLScriptDropAndCreateTableQueryLoader(new string[] { TableSchema, TableName });

                // Uses the create-and-run command, so choosing it executes the select at once. The
                // script items below use CreateQueryCommand.
                MenuItem selectTop1000Rows = new MenuItem()
                {
                    Header = "Select top 1,000 rows",
                    Command = SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand,
                    CommandParameter = SelectQueryLoader,
                };

                var scriptAs = new MenuItem()
                {
                    Header = "Script as",
                };
                scriptAs.Items.Add(new MenuItem()
                {
                    Header = "CREATE",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = createTableQueryLoader
                });
                scriptAs.Items.Add(new MenuItem()
                {
                    Header = "DROP",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = dropTableQueryLoader
                });
                scriptAs.Items.Add(new MenuItem()
                {
                    Header = "DROP and CREATE",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = dropAndCreateTableQueryLoader
                });

                // Export passes the raw schema and name pair, not a loader, as its command
                // parameter.
                var export = new MenuItem() { Header = "Export" };
                export.Items.Add(new MenuItem()
                {
                    Header = "CSV",
                    Command = SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand,
                    CommandParameter = new string[] { TableSchema, TableName }
                });

                var import = new MenuItem() { Header = "Import" };
                import.Items.Add(new MenuItem()
                {
                    Header = "from CSV",
                    Command = SQLProDatabaseTreeEntryCommands.ImportTableAsCSVCommand,
                    CommandParameter = new string[] { TableSchema, TableName }
                });

                // Wraps a drop script in a preview model that carries the title, warning text and
                // connection. Its callback fires only after the drop query succeeds.
                var dropTableQuery = new SQLProPreviewQueryModel()
                {
                    QueryLoader = new MSSQLScriptDropTableQueryLoader(new string[] { TableSchema, TableName }),
                    Title = "Drop table",
                    InformationText = $"Are you sure that you would like to drop the table `{string.Join(".", new string[] { TableSchema, TableName })}`? Once it has been dropped, it cannot be recovered.",
                    AcceptTitle = "Drop table",
                    ProgressTitle = "Dropping table",
                    DBC = DBC,
                    OnQueryExecutedSuccessfully = () =>
                    {
                        // Listeners such as the Tables section remove the matching entry by
                        // comparing this same schema, name path.
                        SQLProNotificationHelper.RaiseTableWasRemoved(this.DBC, new string[] { TableSchema, TableName });
                    },
                };

                var queryCommandDropTable = new MenuItem()
                {
                    Header = "Drop table...",
                    Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand,
                    CommandParameter = dropTableQuery
                };

                ContextMenu tableContextMenu = new ContextMenu();
                tableContextMenu.Items.Add(SQLProDatabaseTreeEntry.NewQueryMenuItem);

                tableContextMenu.Items.Add(new Separator());
                // The drop item and its separator are left out for read-only-intent connections.
                // Every other item appears either way.
                if (!DBC.IsReadOnlyIntent)
                {
                    tableContextMenu.Items.Add(queryCommandDropTable);
                    tableContextMenu.Items.Add(new Separator());
                }

                tableContextMenu.Items.Add(selectTop1000Rows);
                tableContextMenu.Items.Add(scriptAs);
                tableContextMenu.Items.Add(new Separator());
                tableContextMenu.Items.Add(export);
                tableContextMenu.Items.Add(new Separator());

                tableContextMenu.Items.Add(SQLProDatabaseTreeEntry.RefreshMenuItem);

                return tableContextMenu;
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{this.GetType().Name}TODO --- server";
            }
        }

        public override sealed string StyleName => "imageAndLabelTemplate";

        public override sealed string Image
        {
            get
            {
                return PathForImageName("DatabaseTree-Table.png");
            }
        }

        #endregion SQLProDatabaseTreeBaseEntry Members

        /// <summary>
        /// Built fresh on each read, in schema then name order. The table-removed handler compares
        /// against this sequence.
        /// </summary>
        public IEnumerable<string> TablePath => new string[] { TableSchema, TableName };

        public MSSQLDatabaseTreeEntryDatabaseTable(SQLProDBC dbc, string schemaName, string tableName) : base(dbc)
        {
            this.TableSchema = schemaName;
            this.TableName = tableName;
        }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (hasLoaded && !forceReload)
                return;

            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;
            // Children are cleared on the calling thread before the task starts.
            this.Children.Clear();

            // Created once per load call and shared with the query block. A column name that the
            // query returns again in a later row is skipped, so only its first row produces an
            // entry.
            List<string> processedColumns = new List<string>();

            // Get the columns.
            Task.Factory.StartNew(() =>
            {
                List<MSSQLDatabaseTreeEntryDatabaseTableColumn> columnEntries = new List<MSSQLDatabaseTreeEntryDatabaseTableColumn>();

                SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryClientBlock =
                    new SQLProDatabaseConnectionPool.ExecuteQueryBlock((SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Clear our columns
                        columnEntries.Clear();

                        // The error message starts empty for each run of the block.
                        errorMessage = string.Empty;
                        var columnsQuery = this.DBC.QueryLoader.QueryByTitle("ColumnsForTable");
                        // The names are inserted into the query text through placeholders, with
                        // single quotes doubled. For example, O'Brien becomes O''Brien inside the
                        // literal.
                        columnsQuery = columnsQuery.Replace("{TABLE_NAME}", QuoteLiteralContent(this.TableName));
                        columnsQuery = columnsQuery.Replace("{SCHEMA_NAME}", QuoteLiteralContent(this.TableSchema));

                        // Our columns are:
                        // 0 - COLUMN_NAME
                        // 1 - TYPE_NAME
                        // 2 - MAX_LENGTH,
                        // 3 - NUMERIC_PRECISION,
                        // 4 - NUMERIC_SCALE,
                        // 5 - IS_NULLABLE,
                        // 6 - PK,
                        
                        // Inflate the columns.
                        var results = client.ExecuteQuery(columnsQuery,
                            ref errorMessage);

                        while (results.Next(ref errorMessage))
                        {
                            var columnName = results.StringForColumnIndex(0);

                            if (!processedColumns.Contains(columnName))
                            {
                                processedColumns.Add(columnName);

                                // If this is the primary key, set it so as well.
                                var isPrimaryKey = results.BoolForColumnIndex(6);

                                // Detail parts are collected in the order PK (for key columns
                                // only), type, nullability, and then joined with commas, for
                                // example "PK, int, not null".
                                List<string> detailLines = new List<string>();
                                if (isPrimaryKey)
                                    detailLines.Add("PK");

                                // Length, precision and scale are passed on as raw objects. Only
                                // scale has DBNull turned into null before formatting.
                                var maxLength = results.ObjectForColumnIndex(2);
                                var precision = results.ObjectForColumnIndex(3);
                                var scale = results.ObjectForColumnIndex(4);
                                if (DBNull.Value == scale)
                                    scale = null;

                                var columnType = results.StringForColumnIndex(1);
                                // The formatted type is lower-cased for display.
                                columnType = MSSQLClient.DisplayForColumnType(
                                    columnType, maxLength, precision, scale).ToLower();

                                detailLines.Add(columnType);
                                // A true value in column 5 shows "null"; a false value shows "not
                                // null".
                                detailLines.Add(results.BoolForColumnIndex(5) ? "null" : "not null");

                                // Create a column entry
                                var columnEntry = new MSSQLDatabaseTreeEntryDatabaseTableColumn(
                                    this.DBC,
                                    this.TableName,
                                    columnName,
                                    string.Join(", ", detailLines),
                                    isPrimaryKey);

                                columnEntries.Add(columnEntry);
                            }
                        }
                    });

                string error = string.Empty;
                SQLProDatabaseConnectionPool.ExecuteQuery(
                    executeQueryClientBlock,
                    this.DBC,
                    ref error,
                    allowPooled: false);

                // Done, update children now.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    (Action)delegate ()
                    {
                        // Column entries are added in the order the query returned them.
                        hasLoaded = true;
                        // Populate.
                        if (columnEntries != null)
                        {
                            foreach (var columnEntry in columnEntries)
                            {
                                this.Children.Add(columnEntry);
                            }
                        }

                        // Reset after the children are added, so the next forced load can proceed.
                        this.IsLoadingChildEntires = false;

                    });

            }, TaskCreationOptions.LongRunning);
        }

        private static string QuoteLiteralContent(string value)
        {
            // Doubles each single quote for use inside a SQL string literal. A null value returns
            // null, which String.Replace treats as empty, so the placeholder is simply removed.
            return value?.Replace("'", "''");
        }

        #region ISQLProDatabaseTreeHasDoubleClick Members

        public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs the same select-top-1000 query that the context menu offers, with the clicked
            // element as the command target.
            SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand.Execute(SelectQueryLoader, sender as IInputElement);
        }

        #endregion ISQLProDatabaseTreeHasDoubleClick Members

        public int CompareTo(MSSQLDatabaseTreeEntryDatabaseTable other)
        {
            var mssqlDBC = (MSSQLDatabaseConnectionDetails)DBC;

            // A default-schema table sorts before any other. For example, with default dbo, (dbo,
            // Z) against (sales, A) returns -1.
            if (mssqlDBC != null && mssqlDBC.DefaultSchema.Equals(this.TableSchema) && !mssqlDBC.DefaultSchema.Equals(other.TableSchema))
                return -1;
            else if (mssqlDBC != null && !mssqlDBC.DefaultSchema.Equals(this.TableSchema) && mssqlDBC.DefaultSchema.Equals(other.TableSchema))
                return 1;

            // When both or neither table is in the default schema, schema and then name decide,
            // using culture-sensitive String.CompareTo.
            var schemaCompareResults = this.TableSchema.CompareTo(other.TableSchema);
            if (schemaCompareResults != 0)
                return schemaCompareResults;

            return this.TableName.CompareTo(other.TableName);
        }

        /// <summary>
        /// Builds a new list with default-schema tables first, ordered by name, then the rest
        /// ordered by schema and name. The ref parameter is repointed to the new list, and the
        /// caller's original list is left unchanged. For example, with default dbo, (sales, A),
        /// (dbo, Z), (dbo, B) becomes (dbo, B), (dbo, Z), (sales, A).
        /// </summary>
        public static void SortEntries(ref List<MSSQLDatabaseTreeEntryDatabaseTable> entriesToSort, string defaultSchema)
        {
            var sortedResult = new List<MSSQLDatabaseTreeEntryDatabaseTable>();
            var defaultSchemaEntries = entriesToSort.Where(e => e.TableSchema.Equals(defaultSchema))
                .OrderBy(e => e.TableName);
            sortedResult.AddRange(defaultSchemaEntries);

            var otherEntries = entriesToSort.Where(e => !e.TableSchema.Equals(defaultSchema))
               .OrderBy(e => e.TableSchema)
               .ThenBy(e => e.TableName);
            sortedResult.AddRange(otherEntries);

            entriesToSort = sortedResult;
        }
    }
}
