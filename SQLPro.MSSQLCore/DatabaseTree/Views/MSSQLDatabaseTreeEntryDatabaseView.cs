/*
 * Represents one view, named by schema and name, in the database tree. Expanding it runs the
 * ColumnsForTable query on a background task and turns each result row into a column node whose
 * detail text joins the key flag, type and nullability; the nodes are added to Children back on
 * the UI dispatcher. The context menu and a double-click both run a SELECT TOP 1000 built by
 * SelectQueryLoader. CompareTo and SortEntries order table entries with the default schema first,
 * then by schema and name.
 */
using Jalsanix.Core.UI;
using SQLPro.MSSQLCore.Business;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.MSSQLCore.DatabaseTree.Tables;
using System.Linq;

namespace SQLPro.MSSQLCore.DatabaseTree.Views
{
    class MSSQLDatabaseTreeEntryDatabaseView : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeHasDoubleClick
    {
        public string TableSchema { get; internal set; }
        public string TableName { get; internal set; }

        public MSSQLDatabaseTreeEntryDatabaseView(SQLProDBC dbc, string schemaName, string tableName) : base(dbc)
        {
            this.TableSchema = schemaName;
            this.TableName = tableName;
        }

        private bool hasLoaded;

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            // A finished load is reused unless forced, and no second load starts while one is
            // running.
            if (this.hasLoaded && !forceReload) return;

            if (this.IsLoadingChildEntires) return;
            this.IsLoadingChildEntires = true;

            this.Children.Clear();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var columnEntries = new List<MSSQLDatabaseTreeEntryDatabaseTableColumn>();
                // Holds the column names already turned into nodes; a repeated name is skipped, so
                // only its first row sets the key flag and type.
                var processedColumns = new List<string>();
                var error = string.Empty;
                SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    columnEntries.Clear();
                    errorMessage = string.Empty;

                    string query = this.DBC.QueryLoader.QueryByTitle("ColumnsForTable");
                        // Single quotes are doubled to escape them in a SQL string literal, so
                        // O'Neil becomes O''Neil; a null name removes the placeholder, because
                        // string.Replace removes matches when the new value is null.
                        query = query.Replace("{TABLE_NAME}", this.TableName?.Replace("'", "''"));
                        query = query.Replace("{SCHEMA_NAME}", this.TableSchema?.Replace("'", "''"));

                    var results = client.ExecuteQuery(query, ref errorMessage);
                    while (results.Next(ref errorMessage))
                    {
                        var columnName = results.StringForColumnIndex(0);
                        if (processedColumns.Contains(columnName)) continue;
                        processedColumns.Add(columnName);

                        var detailLines = new List<string>();

                        // Row layout: 0 name, 1 type name, 2 max length, 3 precision, 4 scale, 5
                        // nullable, 6 primary key.
                        bool isPrimaryKey = results.BoolForColumnIndex(6);
                        if (isPrimaryKey) detailLines.Add("PK");

                        var maxLength = results.ObjectForColumnIndex(2);
                        var precision = results.ObjectForColumnIndex(3);
                        var scale = results.ObjectForColumnIndex(4);
                        // Only scale is turned from DBNull into null; max length and precision are
                        // passed on as they were read.
                        if (DBNull.Value.Equals(scale)) scale = null;

                        var columnType = results.StringForColumnIndex(1);
                        columnType = MSSQLClient.DisplayForColumnType(columnType, maxLength, precision, scale).ToLower();

                        detailLines.Add(columnType);

                        var isNullable = results.BoolForColumnIndex(5);
                        detailLines.Add(isNullable ? "null" : "not null");

                        // For example, a key column whose lowered type display is "int" and that
                        // rejects nulls gets the detail text "PK, int, not null".
                        var entry = new MSSQLDatabaseTreeEntryDatabaseTableColumn(this.DBC, TableName, columnName, string.Join(", ", detailLines), isPrimaryKey);
                        columnEntries.Add(entry);

                    }

                }, this.DBC, ref error);

                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new System.Action(
                       delegate
                       {
                           // Set even when the query returned no rows, so reopening the node does
                           // not query again without forceReload.
                           this.hasLoaded = true;
                      
                           if (columnEntries != null)
                           {
                               // Columns are added in the order the query returned them, without
                               // sorting.
                               foreach (var entry in columnEntries)
                               {
                                   this.Children.Add(entry);
                               }
                           }

                           this.IsLoadingChildEntires = false;
                       }
                   )
               );
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public override bool CanHaveChildren
        {
            get
            {
                return true;
            }
        }

        public override string DisplayName
        {
            get
            {
                // Should we 'prefix' the schema -- only if not default schema.
                if(this.DBC is Business.MSSQLDatabaseConnectionDetails databaseConnection &&
                     databaseConnection.DefaultSchema.Equals(this.TableSchema))
                {
                    return this.TableName;
                }

                return string.Format("{0}.{1}", this.TableSchema, this.TableName);
            }
        }

        private SQLProStaticQueryLoader SelectQueryLoader
        {
            get
            {
                // A new static loader is built on each access, with schema and name passed through
                // EscapeTablePath before they go into the SELECT.
                return new SQLProStaticQueryLoader(
                    string.Format("SELECT TOP 1000 * FROM {0};", Business.MSSQLEscaper.Instance.EscapeTablePath(this.TableSchema, this.TableName)));
            }
        }

        public override ContextMenu ContextMenu
        {
            get
            {
                // The select item and HandleDoubleClick both give CreateAndRunQueryCommand a
                // loader from SelectQueryLoader, so both run the same query.
                MenuItem selectMenu = new MenuItem() { Header = "Select top 1,000 rows", Command = SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand, CommandParameter = this.SelectQueryLoader };

                MenuItem scriptAsMenu = new MenuItem() { Header = "Script as" };
                scriptAsMenu.Items.Add(new MenuItem() { Header = "CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand });
                scriptAsMenu.Items.Add(new MenuItem() { Header = "DROP", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand });
                scriptAsMenu.Items.Add(new MenuItem() { Header = "DROP and CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand });

                MenuItem exportMenu = new MenuItem() { Header = "Export" };

                // The export command receives a two-element array, schema first and name second.
                exportMenu.Items.Add(new MenuItem() { Header = "CSV", Command = SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand, CommandParameter = new string[] { this.TableSchema, this.TableName } });

                return new ContextMenu() { Items = { NewQueryMenuItem, new Separator(), selectMenu, scriptAsMenu, new Separator(), exportMenu, new Separator(), RefreshMenuItem } };
            }
        }

        public override string Identifier
        {
           get { return this.GetType().Name + "TODO --- server"; }
        }

        public override string StyleName
        {
            get { return "imageAndLabelTemplate"; }
        }

        public override string Image
        {
            get { return base.PathForImageName("DatabaseTree-Table.png"); }
        }

        public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender becomes the command target when it is an IInputElement; otherwise the
            // target is null.
            SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand.Execute(this.SelectQueryLoader, sender as System.Windows.IInputElement);
        }

        public int CompareTo(MSSQLDatabaseTreeEntryDatabaseTable other)
        {
            // An entry in the default schema sorts before one outside it, in either direction.
            // When both or neither are in it, the order falls to the schema and then the name,
            // using culture-aware string.CompareTo. For example, with default dbo, dbo.Z comes
            // before audit.A.
            MSSQLDatabaseConnectionDetails mssqlDBC = this.DBC as Business.MSSQLDatabaseConnectionDetails;
            if(mssqlDBC != null)
            {
                // Check if we're the default schema
                if(mssqlDBC.DefaultSchema.Equals(this.TableSchema) &&
                    !mssqlDBC.DefaultSchema.Equals(other.TableSchema))
                {
                    return -1;
                }
                
                // Same - but other way round
                if (!mssqlDBC.DefaultSchema.Equals(this.TableSchema) &&
                    mssqlDBC.DefaultSchema.Equals(other.TableSchema))
                {
                    return 1;
                }
            }

            var schemaComparison = this.TableSchema.CompareTo(other.TableSchema);
            if (schemaComparison != 0) return schemaComparison;

            return this.TableName.CompareTo(other.TableName);
        }

        /// <summary>
        /// Sort our entries
        /// </summary>
        /// <param name="entriesToSort">entries to sort - passed by reference</param>
        /// <param name="defaultSchema">our default schema</param>
        public static void SortEntries(ref List<MSSQLDatabaseTreeEntryDatabaseTable> entriesToSort, string defaultSchema)
        {
            // A new list is built and assigned to the caller's variable, and the list first passed
            // in keeps its old order. Default-schema entries come first, sorted by name, and then
            // all others by schema and name. For example, with default dbo, [sales.B, dbo.Z,
            // audit.A, dbo.A] becomes [dbo.A, dbo.Z, audit.A, sales.B].
            List<MSSQLDatabaseTreeEntryDatabaseTable> results = new List<MSSQLDatabaseTreeEntryDatabaseTable>();

            // Display results that are in the default schema first
            var defaultSchemaResults = entriesToSort.Where(e => e.TableSchema.Equals(defaultSchema))
                .OrderBy(e => e.TableName);

            results.AddRange(defaultSchemaResults);

            var allOtherSchemaResults = entriesToSort.Where(e => e.TableSchema.Equals(defaultSchema) == false)
                .OrderBy(e => e.TableSchema)
                .ThenBy(e => e.TableName);

            results.AddRange(allOtherSchemaResults);

            // Now reset the entriesToSort
            entriesToSort = results;
        }
    }
}
