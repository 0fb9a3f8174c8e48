/*
 * Builds the "Views" folder node under a database. Expanding it runs the
 * List_ViewsInDatabase_NonSystem query on a background task and creates one
 * MSSQLDatabaseTreeEntryDatabaseTable entry per returned row. Back on the UI dispatcher it either
 * shows a single error node or adds the entries, sorted by that type's SortEntries with the
 * connection's default schema. The hasLoaded and IsLoadingChildEntires flags stop repeated or
 * overlapping loads.
 */
using Jalsanix.Core.UI;

using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using SQLPro.MSSQLCore.DatabaseTree.Tables;
using SQLPro.MSSQLCore.Business;

namespace SQLPro.MSSQLCore.DatabaseTree.Views
{
    class MSSQLDatabaseTreeEntrySectionViews : SQLProDatabaseTreeEntry
    {
        private bool hasLoaded;

        public MSSQLDatabaseTreeEntrySectionViews(SQLProDBC dbc) : base(dbc)
        {
        }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (this.hasLoaded && !forceReload) return;

            if (this.IsLoadingChildEntires) return;
            this.IsLoadingChildEntires = true;

            this.Children.Clear();

            // Read once on the calling thread and captured by both the background query and the
            // dispatcher callback, which use its DefaultSchema.
            MSSQLDatabaseConnectionDetails mssqlDBC = this.DBC as MSSQLDatabaseConnectionDetails;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var tableEntries = new List<MSSQLDatabaseTreeEntryDatabaseTable>();
                var error = string.Empty;
                SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    tableEntries.Clear();
                    errorMessage = string.Empty;

                    string query = this.DBC.QueryLoader.QueryByTitle("List_ViewsInDatabase_NonSystem");

                    var results = client.ExecuteQuery(query, ref errorMessage);
                    while (results.Next(ref errorMessage))
                    {
                        // Column 1 holds the schema and column 2 the view name; an empty or null
                        // schema falls back to the default schema, so every entry has a schema to
                        // sort on.
                        var schemaName = results.StringForColumnIndex(1);
                        if(string.IsNullOrEmpty(schemaName))
                        {
                            schemaName = mssqlDBC.DefaultSchema;
                        }

                        var tableName = results.StringForColumnIndex(2);
                        var entry = new MSSQLDatabaseTreeEntryDatabaseTable(this.DBC, schemaName, tableName);
                        tableEntries.Add(entry);
                    }

                }, this.DBC, ref error);

                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                  new System.Action(
                      delegate
                      {
                          this.hasLoaded = true;

                          // Any non-empty error replaces the whole list with one error node, and
                          // hasLoaded is still set, so only a forced reload tries again.
                          if (!string.IsNullOrEmpty(error))
                          {
                              var entry = new SQLProErrorTreeEntry(this.DBC, error);
                              this.Children.Add(entry);
                          }
                          else if (tableEntries != null)
                          {
                              // SortEntries puts a new, sorted list into tableEntries through ref
                              // before the loop adds the entries.
                              MSSQLDatabaseTreeEntryDatabaseTable.SortEntries(ref tableEntries, mssqlDBC.DefaultSchema);
                              foreach (var entry in tableEntries)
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
                return "Views";
            }
        }

        public override string Identifier
        {
           // Fixed for this type, giving "MSSQLDatabaseTreeEntrySectionViewsViews".
           get { return this.GetType().Name + "Views"; }
        }

        public override ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu() { Items = { NewQueryMenuItem, new Separator(), RefreshMenuItem } };
            }
        }

        public override string StyleName
        {
            get { return "imageAndLabelTemplate"; }
        }

        public override string Image
        {
            get
            {
                return base.PathForImageName("DatabaseTree-Folder.png");
            }
        }
    }
}
