/*
 * Builds the SQL Server stored-procedure node of the database tree and its two kinds of child
 * node. A procedure node is identified by its path, read as schema first and name last, and offers
 * a context menu of script, drop and execute commands built from query loaders over that path.
 * Expanding it calls BeginLoadChildEntries, which clears the children and starts a background
 * task. LoadChildEntries queries the parameters and makes a node for each row, or a "No
 * parameters" placeholder when the query returns no rows without error. It then hands the list to
 * the UI thread through the dispatcher. hasLoaded and IsLoadingChildEntires stop loads from
 * repeating or overlapping.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Design;
using System.Windows;
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.Business;
using SQLPro.MSSQLCore.QueryLoaders.Table;
using SQLPro.MSSQLCore.QueryLoaders.StoredProcedures;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.Core.UI.ExecuteProcedure;
using SQLPro.Core.QueryLoader;

namespace SQLPro.MSSQLCore.DatabaseTree.Programmability.StoredProcedures
{
    public class MSSQLDatabaseTreeEntryStoredProcedure : SQLProDatabaseTreeEntry
    {
        // Flag to determine whether we've already loaded or not
        private bool hasLoaded = false;

        /// <summary>
        /// The code treats First() as the schema and Last() as the procedure name, both in the
        /// parameter query and in DisplayName.
        /// </summary>
        public IEnumerable<string> ProcedurePath { get; internal set; }

		#region Overrides
		public override sealed bool CanHaveChildren { get { return true; } }

        public override sealed string DisplayName
        {
            get
            {
                // If we are visibly associated with a MSSQL dbc, see if it matches the default
                // schema, if so, just return the name
                var mssqlDBC = this.DBC as MSSQLDatabaseConnectionDetails;

                // With default schema "dbo", the path ["dbo","GetOrders"] shows "GetOrders" while
                // ["sales","GetOrders"] shows "sales.GetOrders". string.Equals is ordinal here, so
                // "DBO" would not match "dbo". An empty path skips the shortcut.
                if (mssqlDBC != null
                    && ProcedurePath.Count() > 0
                    && mssqlDBC.DefaultSchema.Equals(ProcedurePath.First()))
                {
                    return ProcedurePath.Last();
                }

					return string.Join(".", ProcedurePath);
			}
        }
        public override string Image { get { return PathForImageName("DatabaseTree-StoredProcedure.png"); } }

        /// <summary>
        /// The menu, its loaders and its models are rebuilt on every read, so they always use the
        /// current ProcedurePath and DBC.
        /// </summary>
        public override sealed ContextMenu ContextMenu
        {
            get
            {
                MSSQLScriptCreateStoredProcedureQueryLoader createProcedureQueryLoader =
                    new MSSQLScriptCreateStoredProcedureQueryLoader(ProcedurePath);

                MSSQLScriptDropStoredProcedureQueryLoader dropProcedureQueryLoader =
                    new MSSQLScriptDropStoredProcedureQueryLoader(ProcedurePath);

                MSSQLScriptDropAndCreateStoredProcedureQueryLoader dropAndCreateProcedureQueryLoader =
                    new MSSQLScriptDropAndCreateStoredProcedureQueryLoader(ProcedurePath);

                MenuItem scriptAsMenuItem = new MenuItem() { Header = "Script as" };
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = createProcedureQueryLoader });
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "DROP", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = dropProcedureQueryLoader });
                scriptAsMenuItem.Items.Add(new MenuItem { Header = "DROP and CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = dropAndCreateProcedureQueryLoader });

                // This is the confirmation model for dropping. Only after the drop query succeeds
                // does it raise the procedure-removed notification for this connection and path.
                SQLProPreviewQueryModel dropProcedureModel = new SQLProPreviewQueryModel()
                {
                    QueryLoader = new MSSQLScriptDropStoredProcedureQueryLoader(ProcedurePath),
                    Title = "Drop procedure",
                    InformationText = string.Format("Are you sure that you would like to drop the procedure `{0}`? Once it has been dropped, it cannot be recovered.", string.Join(".", ProcedurePath)),
                    AcceptTitle = "Drop procedure",
                    ProgressTitle = "Dropping procedure",
                    DBC = DBC,
                    OnQueryExecutedSuccessfully = delegate () { SQLProNotificationHelper.RaiseProcedureWasRemoved(DBC, ProcedurePath); }
                };

                MenuItem dropProcedureMenuItem = new MenuItem() { Header = "Drop procedure...", Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand, CommandParameter = dropProcedureModel };

                SQLProExecuteProcedureModel executeProcedureModel = new SQLProExecuteProcedureModel() { ProcedurePath = this.ProcedurePath, DBC = this.DBC };
                MenuItem executeProcedureMenuItem = new MenuItem() { Header = "Execute procedure...", Command = SQLProDatabaseTreeEntryCommands.ExecuteProcedureCommand, CommandParameter = executeProcedureModel };

                ContextMenu menu = new ContextMenu();
                menu.Items.Add(NewQueryMenuItem);
                menu.Items.Add(new Separator());

                // The drop item and its separator are left out for connections flagged with
                // read-only intent. The execute and script items are still shown.
                if (!DBC.IsReadOnlyIntent)
                {
                    menu.Items.Add(dropProcedureMenuItem);
                    menu.Items.Add(new Separator());
                }

                menu.Items.Add(executeProcedureMenuItem);
                menu.Items.Add(new Separator());

                menu.Items.Add(scriptAsMenuItem);
                menu.Items.Add(new Separator());
                menu.Items.Add(RefreshMenuItem);

                return menu;
            }
        }

        // Create a unique identifier
        public override sealed string Identifier
        {
            get
            {
                return GetType().Name + "Procedure";
            }
        }

        // Return style name
        public override sealed string StyleName { get { return "imageAndLabelTemplate"; } }

        #endregion

        // Constructor
        public MSSQLDatabaseTreeEntryStoredProcedure(SQLProDBC dbc, IEnumerable<string> procedurePath) : base(dbc)
        {
            ProcedurePath = procedurePath;
        }

        #region
        /// <summary>
        /// This returns early if children are already loaded, unless a reload is forced. It also
        /// returns early while a load is in progress, so two tasks never fill Children at once.
        /// </summary>
        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            // Have we already loaded?
            if(hasLoaded && !forceReload)
                return;

            // Are we already loading entires?
            if (IsLoadingChildEntires)
                return;

            // The flag is set on the calling thread before the task starts, so a second call
            // returns early. Only the dispatcher callback at the end of LoadChildEntries clears
            // it.
            IsLoadingChildEntires = true;

            // Remove all entries
            Children.Clear();

            // LongRunning asks the task scheduler for a dedicated thread, so the blocking database
            // call does not hold a thread-pool worker.
            Task.Factory.StartNew(LoadChildEntries, TaskCreationOptions.LongRunning);
		}

        private void LoadChildEntries()
        {
            // Create empty list
            List<SQLProDatabaseTreeEntry> entries = new List<SQLProDatabaseTreeEntry>();

			var errorMessage = string.Empty;

			SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string queryError)
			{
				// Each run of the delegate starts from an empty list, so rows from an earlier run
				// of it are not kept.
				entries.Clear();

				var query = DBC.QueryLoader.QueryByTitle("List_ParametersForStoredProcedure");
				// The placeholders are replaced by plain text substitution. For
				// ["dbo","GetOrders"] the query gets dbo and GetOrders. For a one-part path, both
				// placeholders get the same value.
				query = query.Replace("{SCHEMA}", ProcedurePath.First());
				query = query.Replace("{PROCEDURE_NAME}", ProcedurePath.Last());

				DatabaseResultSet rs = client.ExecuteQuery(query, ref queryError);

				while (rs.Next(ref queryError))
				{
					var parameterName = rs.StringForColumnIndex(0);
					var parameterType = rs.StringForColumnIndex(1);

					var parameter = new MSSQLDatabaseTreeEntryStoredProcedureParameter(DBC, parameterName, parameterType);
					entries.Add(parameter);
				}
			}, DBC, ref errorMessage, true, false);

			// The placeholder is added only when the query reported no error and returned no rows.
			// After an error the node gets no children.
			if (string.IsNullOrEmpty(errorMessage) && 0 == entries.Count)
				entries.Add(new MSSQLDatabaseTreeEntryStoredProcedureNoParameters(DBC));

			// Children is changed only on the UI thread. hasLoaded is set here, after the load, so
			// a later non-forced call returns early. IsLoadingChildEntires is cleared last, once
			// all entries are added.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
			{
				hasLoaded = true;

				foreach (SQLProDatabaseTreeEntry entry in entries)
				{
					Children.Add(entry);
				}

				IsLoadingChildEntires = false;
			}));
        }
        #endregion
    }

    /// <summary>
    /// A leaf shown under a procedure that has no parameters. It has no children and no context
    /// menu.
    /// </summary>
    class MSSQLDatabaseTreeEntryStoredProcedureNoParameters : SQLProDatabaseTreeEntry
    {
        #region Overrides

        public override sealed bool CanHaveChildren { get { return false; } }

        // Create a unique identifier
        public override sealed string Identifier
        {
            get
            {
                return GetType().Name + "MSSQLDatabaseTreeEntryStoredProcedureNoParameters";
            }
        }

        // Return style name
        public override sealed string StyleName { get { return "imageAndLabelTemplate"; } }
        public override sealed string DisplayName { get { return "No parameters"; } }
        public override string Image { get { return PathForImageName("DatabaseTree-StoredProcedure.png"); } }
        #endregion

        public MSSQLDatabaseTreeEntryStoredProcedureNoParameters(SQLProDBC dbc) : base(dbc)
        {
        }

        #region Overrides

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                return null;
            }
        }


        #endregion
    }

    /// <summary>
    /// A leaf for one parameter. The label is its name, and its data type is exposed through
    /// Details for display with the "detailsTemplate" style.
    /// </summary>
    public class MSSQLDatabaseTreeEntryStoredProcedureParameter : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails
    {
        #region Instance variables
        private string name;
        private string dataType;
        #endregion

        public override sealed string DisplayName { get { return name; } }

        #region Overrides
        public override sealed bool CanHaveChildren { get { return false; } }

		// Create a unique identifier
		public override sealed string Identifier
        {
            get
            {
                return GetType().Name + "ProcedureParameter";
            }
        }

        // Return style name
        public override sealed string StyleName { get { return "detailsTemplate"; } }

        /// <summary>
        /// This holds the type text read from column 1 of the parameter query.
        /// </summary>
        public string Details { get { return dataType; } }
        public override string Image { get { return PathForImageName("DatabaseTree-StoredProcedure.png"); } }
        #endregion

        #region Constructor
        public MSSQLDatabaseTreeEntryStoredProcedureParameter(SQLProDBC dbc, string name, string dataType) : base(dbc)
        {
            this.name = name;
            this.dataType = dataType;
        }
        #endregion

        public override sealed ContextMenu ContextMenu
        {
            get { return null; }
        }
    }
}
