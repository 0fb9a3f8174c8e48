/*
 * A group header in the tree. It always reports itself expanded, unselectable and not selected,
 * and it can have children but never shows an expander. It uses the label template with no image
 * and no context menu. Its Identifier joins the type name and the group name, so the group
 * "Tables" gives "SQLProNonCollapsableGroupDatabaseTreeEntry" followed by "Tables".
 */
using System.Windows.Controls;

namespace Jalsanix.Core.UI
{
    /// <summary>
    /// "Group" headers in the source list -- still able to have children, but prevented from collapsing by default.
    /// </summary>
    public class SQLProNonCollapsableGroupDatabaseTreeEntry : SQLProDatabaseTreeBaseEntry
    {
        /// <summary>
        /// This is declared without override and so hides the base property. The getter always
        /// returns true and the setter discards the value. Code that reaches the entry as
        /// SQLProDatabaseTreeBaseEntry, such as the tree view's key handler, still reads and writes
        /// the base flag and can still trigger BeginLoadChildEntries.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        /// <summary>
        /// Does not have an image
        /// </summary>
        public override string Image
        {
            get { return null; }
        }

        public string GroupName { get; set; }

        public sealed override bool CanHaveChildren { get { return true; } }

        public bool HideDatabaseTreeExpander { get { return true; } }

        /// <summary>
        /// Always reads false, and any value set is dropped without a change notification.
        /// </summary>
        public new bool IsSelected
        {
            get { return false; }
            set { }
        }

        public bool DatabaseTreeCanBeSelected { get { return false; } }

        /// <summary>
        /// The group name is returned unchanged, including null when the group was constructed with
        /// null.
        /// </summary>
        public override string DisplayName { get { return GroupName; } }

        public sealed override string Identifier { get { return GetType().Name + GroupName; } }

        public override ContextMenu ContextMenu { get { return null; } }

        public SQLProNonCollapsableGroupDatabaseTreeEntry(string groupName) : base()
        { GroupName = groupName; }

        public override string StyleName { get { return "labelTemplate"; } }
    }
}
