/*
 * Schema node whose three section children are built in the constructor, each given the same DBC
 * and schema name, so nothing is queried when the node is created. Its identifier joins the type
 * name with the schema name, for example SnowflakeDatabaseTreeEntrySchemaPUBLIC. This keeps it
 * apart from a database node's identifier, which is the bare name.
 */
using System.Windows.Controls;
using SQLPro.Core.Business;
using SQLPro.SnowflakeCore.DatabaseTree.Programmability;
using SQLPro.SnowflakeCore.DatabaseTree.Tables;
using SQLPro.SnowflakeCore.DatabaseTree.Views;

namespace SQLPro.SnowflakeCore.DatabaseTree
{
    /// <summary>
    /// Schema node under a database, with its Tables, Views and Programmability sections.
    /// </summary>
    public class SnowflakeDatabaseTreeEntrySchema : SQLProDatabaseTreeEntry
    {
        public string SchemaName { get; set; }

        public sealed override bool CanHaveChildren => true;

        public override string DisplayName => this.SchemaName;

        public sealed override string Identifier => this.GetType().Name + this.SchemaName;

        public sealed override ContextMenu ContextMenu => new ContextMenu()
        {
            Items = { SQLProDatabaseTreeEntry.NewQueryMenuItem }
        };

        public override string StyleName => "imageAndLabelTemplate";

        public override string Image => this.PathForImageName("DatabaseTree-Folder.png");

        public SnowflakeDatabaseTreeEntrySchema(SQLProDBC dbc, string schemaName) : base(dbc)
        {
            this.SchemaName = schemaName;

            this.Children.Add(new SnowflakeDatabaseTreeEntrySectionTables(dbc, schemaName));
            this.Children.Add(new SnowflakeDatabaseTreeEntrySectionViews(dbc, schemaName));
            this.Children.Add(new SnowflakeDatabaseTreeEntrySectionProgrammability(dbc, schemaName));
        }
    }
}
