/*
 * Defines the Programmability folder node shown under a schema in the database tree. It always
 * reports that it has children, and its constructor adds exactly one: a Stored Procedures section
 * that loads its own entries. Its context menu offers a new query and a refresh.
 */
using SQLPro.Core.Business;
using SQLPro.SnowflakeCore.DatabaseTree.Programmability.StoredProcedures;
using SQLPro.SnowflakeCore.DatabaseTree.Tables;
using System.Windows.Controls;

namespace SQLPro.SnowflakeCore.DatabaseTree.Programmability
{
    /// <summary>
    /// Programmability entry
    /// </summary>
    public class SnowflakeDatabaseTreeEntrySectionProgrammability : SQLProDatabaseTreeEntry
    {
        public override sealed bool CanHaveChildren { get { return true; } }
        public override string DisplayName { get { return "Programmability"; } }
        /// <summary>
        /// Built from the runtime type name plus a suffix, so it differs from the identifiers of
        /// sibling sections.
        /// </summary>
        public override sealed string Identifier { get { return this.GetType().Name + "Programmability"; } }
        public override sealed ContextMenu ContextMenu
        {
            get
            {
                var contextMenu = new ContextMenu()
                {
                    Items = { NewQueryMenuItem, new Separator(), RefreshMenuItem }
                };
                return contextMenu;
            }
        }
        private string parentSchema;

        public SnowflakeDatabaseTreeEntrySectionProgrammability(SQLProDBC dbc, string parentSchema)
                : base(dbc)
        {
            // The child is added at construction rather than by a load, so expanding this node
            // shows it without running a query.
            Children.Add(new SnowflakeDatabaseTreeEntrySectionStoredProcedures(dbc));

            this.parentSchema = parentSchema;
        }

        // An example of styling for individual tree entry types
        public override string StyleName { get { return "imageAndLabelTemplate"; } }
        public override string Image { get { return PathForImageName("DatabaseTree-Folder.png"); } }
    }
}
