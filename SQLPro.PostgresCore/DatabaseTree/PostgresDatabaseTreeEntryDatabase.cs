/*
 * Tree node for one Postgres database, named by DatabaseName. Its children are fixed in the
 * constructor: a Tables section, then a Views section, both given the same connection details as
 * this node. It starts expanded and loads nothing itself. DisplayName and Identifier both return
 * the database name, and the context menu offers only a new query.
 */
using System.Windows.Controls;
using SQLPro.Core.Business;
using SQLPro.PostgresCore.DatabaseTree.Tables;
using SQLPro.PostgresCore.DatabaseTree.Views;

namespace SQLPro.PostgresCore.DatabaseTree
{
    public class PostgresDatabaseTreeEntryDatabase : SQLProDatabaseTreeEntry
    {
        public string DatabaseName { get; set; }

        public sealed override bool CanHaveChildren
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return this.DatabaseName; }
        }

        public sealed override string Identifier
        {
            get { return DatabaseName; }
        }

        public sealed override ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu() { Items = { NewQueryMenuItem } };
            }
        }

        public PostgresDatabaseTreeEntryDatabase(SQLProDBC dbc, string databaseName) : base(dbc)
        {
            this.DatabaseName = databaseName;

            this.IsExpanded = true;

            this.Children.Add(new PostgresDatabaseTreeEntrySectionTables(dbc));

            this.Children.Add(new PostgresDatabaseTreeEntrySectionViews(dbc));
        }

        public override string StyleName
        {
            get { return "imageAndLabelTemplate"; }
        }

        public override string Image
        {
            get { return this.PathForImageName("DatabaseTree-Database.png"); }
        }
    }
}
