/*
 * A leaf node for one table column. It can never have children, is drawn with the details
 * template, and shows a primary-key icon or a plain column icon. DetailsConverter shows its
 * ColumnType as the row's details text.
 */
using System.Windows.Controls;

namespace Jalsanix.Core.UI
{
    public class SQLProTableTreeColumnEntry : SQLProDatabaseTreeBaseEntry
    {
        #region Identity
        public sealed override bool CanHaveChildren { get { return false; } }

        /// <summary>
        /// This property has only a getter, so the column name is fixed once the constructor has
        /// run.
        /// </summary>
        public string ColumnName { get;}

        public bool IsPrimaryKey { get; set; }

        public override string DisplayName
        {
            get { return ColumnName; }
        }

        /// <summary>
        /// Joins the type name and the column name. The column "id" gives
        /// "SQLProTableTreeColumnEntry" followed by "id".
        /// </summary>
        public sealed override string Identifier
        {
            get { return GetType().Name + ColumnName; }
        }

        #endregion Identity

        public override ContextMenu ContextMenu
        {
            get
            {
                // Each read builds a new menu that holds only a separator.
                var contextMenu = new ContextMenu()
                {
                    Items =
                    {
                        new Separator()
                    }
                };
                return contextMenu;
            }
        }

        public string ColumnType { get; set; }

        public SQLProTableTreeColumnEntry(string columnName, string columnType) : base()
        {
            ColumnName = columnName;
            ColumnType = columnType;
            // This goes through the base IsExpanded setter, so it raises a change notification and
            // calls BeginLoadChildEntries during construction.
            IsExpanded = true;
        }

        #region Styling
        public override string StyleName { get { return "detailsTemplate"; } }

        public override string Image
        {
            get
            {
                // IsPrimaryKey is read each time Image is read. Changing IsPrimaryKey raises no
                // notification, so a bound image only updates when the binding reads Image again.
                if (IsPrimaryKey)
                    return PathForImageName("DatabaseTree-PK.png");
                else
                    return PathForImageName("DatabaseTree-Column.png");
            }
        }
        #endregion Styling
    }
}
