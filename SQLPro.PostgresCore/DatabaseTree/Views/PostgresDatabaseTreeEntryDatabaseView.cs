/*
 * Represents one Postgres view as a tree node, mirroring the table node: qualified or bare display
 * name, a right-click menu, and columns loaded as children on demand. BeginLoadChildEntries reads
 * columns on a background task, passing true to the columns loader, and then fills Children on the
 * WPF dispatcher, guarded by hasLoaded and IsLoadingChildEntires. Dropping the view and its Script
 * as DROP item both use a plain DROP VIEW statement instead of the table drop script. A successful
 * drop raises the table-removed notification, which PostgresDatabaseTreeEntrySectionViews uses to
 * remove this node.
 */
namespace SQLPro.PostgresCore.DatabaseTree.Views
{
    using SQLPro.Core.Business;
    using SQLPro.Core.Business.QueryLoader;
    using SQLPro.Core.PreviewQueryWindow;
    using SQLPro.Core.QueryLoader;
    using SQLPro.PostgresCore.Business;
    using SQLPro.PostgresCore.DatabaseTree.Tables;
    using SQLPro.PostgresCore.QueryLoaders.Table;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    internal class PostgresDatabaseTreeEntryDatabaseView : SQLProDatabaseTreeEntry, Jalsanix.Core.UI.ISQLProDatabaseTreeHasDoubleClick, ISQLProDatabaseTreeTableEntry
    {
        /// <summary>
        /// Two-part path of schema and view name, as built by the Views section. Last() is the view
        /// name, so the sequence must not be empty.
        /// </summary>
        public IEnumerable<string> TablePath { get; internal set; }
        /// <summary>
        /// Set on the UI thread after any finished load, including a failed one, so later
        /// expansions reuse the children unless forceReload is set.
        /// </summary>
        bool hasLoaded;
        /// <summary>
        /// Assigned by the Views section: true only when the listed views span more than one
        /// schema. For example, ["public","v"] then shows "public.v" instead of "v".
        /// </summary>
        public bool DisplaySchema { get; set; }
        public override sealed bool CanHaveChildren => true;

        public override sealed string DisplayName
        {
            get
            {
                if (DisplaySchema) return String.Join(".", TablePath);
                else return TablePath.Last();
            }
        }

        /// <summary>
        /// Rebuilt on every access from the escaped path, with at most 1000 rows returned.
        /// </summary>
        private SQLProStaticQueryLoader SelectQueryLoader
        {
            get
            {
                return new SQLProStaticQueryLoader($"SELECT * FROM {PostgresEscaper.Instance.EscapeTablePath(TablePath)} LIMIT 1000;");
            }
        }

        /// <summary>
        /// A new loader is made on each access, so the Script as DROP item and the drop dialog each
        /// get their own instance with the same text. For example, ["public","v"] gives DROP VIEW
        /// followed by the escaped public.v path.
        /// </summary>
        private SQLProStaticQueryLoader DropQueryLoader => new SQLProStaticQueryLoader($"DROP VIEW {PostgresEscaper.Instance.EscapeTablePath(TablePath)};");

        /// <summary>
        /// The whole menu is rebuilt on every access, so it follows the current path and the
        /// connection's read-only intent.
        /// </summary>
        public override sealed ContextMenu ContextMenu
        {
            get
            {
                // CREATE and DROP and CREATE use the table script loaders with this path. DROP
                // uses the DROP VIEW loader defined above.
                var scriptCreateQuery = new PostgresScriptCreateTableQueryLoader(TablePath);
                var scriptDropQuery = DropQueryLoader;
                var scriptDropAndCreateQuery = new PostgresScriptDropAndCreateTableQueryLoader(TablePath);

                var selectTopMenu = new MenuItem
                {
                    Header = "Select top 1000 rows",
                    Command = SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand,
                    CommandParameter = SelectQueryLoader
                };
                var scriptAsMenu = new MenuItem
                {
                    Header = "Script as"
                };
                scriptAsMenu.Items.Add(new MenuItem
                {
                    Header = "CREATE",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = scriptCreateQuery
                });
                scriptAsMenu.Items.Add(new MenuItem
                {
                    Header = "DROP",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = scriptDropQuery
                });
                scriptAsMenu.Items.Add(new MenuItem
                {
                    Header = "DROP and CREATE",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = scriptDropAndCreateQuery
                });
                var exportMenu = new MenuItem
                {
                    Header = "Export"
                };
                exportMenu.Items.Add(new MenuItem
                {
                    Header = "CSV",
                    Command = SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand,
                    CommandParameter = TablePath
                });
                var importMenu = new MenuItem
                {
                    Header = "Import"
                };
                importMenu.Items.Add(new MenuItem
                {
                    Header = "from CSV",
                    Command = SQLProDatabaseTreeEntryCommands.ImportTableAsCSVCommand,
                    CommandParameter = TablePath
                });
                // The dialog runs DropQueryLoader only after confirmation. On success it raises
                // table-removed with this connection and path, and the Views section matches on
                // exactly those.
                var dropTablePreviewModel = new SQLProPreviewQueryModel
                {
                    QueryLoader = DropQueryLoader,
                    Title = "Drop table",
                    InformationText = $"Are you sure that you would like to drop the table `{String.Join(".", TablePath)}`? Once it has been dropped, it cannot be recovered.",
                    AcceptTitle = "Drop table",
                    ProgressTitle = "Dropping table",
                    DBC = DBC,
                    OnQueryExecutedSuccessfully = () =>
                    {
                        SQLProNotificationHelper.RaiseTableWasRemoved(DBC, TablePath);
                    }
                };
                var dropTableTopMenu = new MenuItem
                {
                    Header = "Drop table...",
                    Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand,
                    CommandParameter = dropTablePreviewModel
                };

                var contextMenu = new ContextMenu();
                contextMenu.Items.Add(NewQueryMenuItem);
                contextMenu.Items.Add(new Separator());
                // On read-only connections both the drop entry and its separator are left out.
                if (!DBC.IsReadOnlyIntent)
                {
                    contextMenu.Items.Add(dropTableTopMenu);
                    contextMenu.Items.Add(new Separator());
                }

                contextMenu.Items.Add(selectTopMenu);
                contextMenu.Items.Add(scriptAsMenu);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(exportMenu);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(RefreshMenuItem);
                return contextMenu;
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{GetType().Name}TODO --- server";
            }
        }
        public override sealed string StyleName => "imageAndLabelTemplate";
        public override sealed string Image => PathForImageName("DatabaseTree-Table.png");

        public PostgresDatabaseTreeEntryDatabaseView(SQLProDBC dbc, IEnumerable<string> tablePath) : base(dbc)
        {
            TablePath = tablePath;
        }

        public override void BeginLoadChildEntries(Boolean forceReload = false)
        {
            // A finished load is kept unless forceReload is set. A load in progress blocks every
            // call, forced or not.
            if (this.hasLoaded && !forceReload)
                return;
            if (IsLoadingChildEntires)
                return;
            // The flag is set before clearing and starting the task, so repeated expansion on the
            // UI thread cannot start a second load.
            IsLoadingChildEntires = true;
            this.Children.Clear();

            // LongRunning keeps the blocking metadata query on its own thread rather than the UI
            // thread or the shared pool queue.
            Task.Factory.StartNew(() =>
            {
                var columnEntries = new List<PostgresDatabaseTreeEntryDatabaseTableColumn>();
                var columnsLoader = new PostgresColumnsLoader(DBC);

                var error = string.Empty;
                // The view node passes true here, whereas the table node passes false. A non-empty
                // error after the call marks a failure.
                var allColumns = columnsLoader.LoadColumns(TablePath, true, ref error);
                foreach (var column in allColumns)
                {
                    var columnName = column.ColumnName;
                    var isPrimaryKey = column.IsPK;
                    var dataType = column.DataType;
                    var isNullable = column.IsNullable;
                    // Column entries receive only the view name, not the schema.
                    var columnEntry = new PostgresDatabaseTreeEntryDatabaseTableColumn(DBC, TablePath.Last(), columnName, dataType, isPrimaryKey, isNullable);
                    columnEntries.Add(columnEntry);
                }

                // Children is only changed on the dispatcher thread, after the list is fully
                // built.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {

                    // Set even on error, so the error node stays until a forced refresh.
                    hasLoaded = true;
                    // On error, a single error node replaces any columns that were read.
                    if (!String.IsNullOrEmpty(error))
                    {
                        var errorTreeEntry = new SQLProErrorTreeEntry(DBC, error);
                        this.Children.Add(errorTreeEntry);
                    }
                    else if (columnEntries != null)
                    {
                        foreach (var columnEntry in columnEntries)
                        {
                            this.Children.Add(columnEntry);
                        }
                    }
                    // Released last, so a new load cannot start before these children are added.
                    IsLoadingChildEntires = false;
                }));
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Double-click runs the same top-1000 SELECT as the menu item, with sender as the command
        /// target when it is an IInputElement.
        /// </summary>
        public void HandleDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand.Execute(this.SelectQueryLoader, sender as IInputElement);
        }
    }
}
