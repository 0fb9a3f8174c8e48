/*
 * A tree node for one database table. It can hold children, is drawn with the image-and-label
 * template and the table icon, and offers a context menu whose "New column" item fires
 * TreeCommands.NewColumnCommand.
 */
using System.Windows.Controls;

namespace Jalsanix.Core.UI
{
    /// <summary>
    /// Represents a table in the database tree
    /// </summary>
    public class SQLProTableTreeEntry : SQLProDatabaseTreeBaseEntry
    {
        /// <summary>
        /// DisplayName and Identifier both follow TableName. Changing it raises no notification.
        /// </summary>
        public string TableName { get; set; }

        public sealed override bool CanHaveChildren { get { return true; } }

        public override string DisplayName { get { return TableName; } }

        public sealed override string Identifier
        {
            // Joins the type name and the table name. The table "users" gives
            // "SQLProTableTreeEntry" followed by "users".
            get { return GetType().Name + TableName; }
        }
        /// <summary>
        /// Each read builds a new menu: a separator, the "New column" item, and another separator.
        /// </summary>
        public override ContextMenu ContextMenu
        {
            get
            {
                // Add menu item
                var menuItem = new MenuItem()
                {
                    Header = "New column"
                };
                // As a routed command it runs only where a CommandBinding for NewColumnCommand
                // exists on the element tree that it routes through.
                menuItem.Command = TreeCommands.NewColumnCommand;

                var contextMenu = new ContextMenu()
                {
                    Items =
                        {
                            new Separator(),
                            menuItem,
                            new Separator()
                        }
                };
                return contextMenu;
            }
        }

        public SQLProTableTreeEntry(string tableName) : base()
        { TableName = tableName; }

        #region Styling
        public override string StyleName { get { return "imageAndLabelTemplate"; } }

        public override string Image
        {
            get
            {
                return PathForImageName("DatabaseTree-Table.png");
            }
        }
        #endregion Styling
    }
}
