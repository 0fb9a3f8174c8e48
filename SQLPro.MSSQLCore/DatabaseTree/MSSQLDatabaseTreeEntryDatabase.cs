/*
 * Database node in the browser tree. It shows the database name with a database icon, opens with a
 * New Query menu, and starts expanded with Tables, Views and Programmability sections as children,
 * all sharing the node's dbc.
 */
using System.Windows.Controls;
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.Business;
using SQLPro.MSSQLCore.DatabaseTree.Programmability;
using SQLPro.MSSQLCore.DatabaseTree.Tables;
using SQLPro.MSSQLCore.DatabaseTree.Views;

namespace SQLPro.MSSQLCore.DatabaseTree
{
    public class MSSQLDatabaseTreeEntryDatabase : SQLProDatabaseTreeEntry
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

        /// <summary>
        /// The identifier is the raw database name, the same text as DisplayName.
        /// </summary>
        public sealed override string Identifier
        {
            get { return DatabaseName; }
        }


        /// <summary>
        /// Each read builds a new menu that holds the shared NewQueryMenuItem.
        /// </summary>
        public sealed override ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu()
                {
                    Items = {
                        SQLPro.Core.Business.SQLProDatabaseTreeEntry.NewQueryMenuItem,
                }
                };
            }
        }

        /// <summary>
        /// The sections are added in the constructor, in the order Tables, Views, Programmability,
        /// which is the order they appear under the node.
        /// </summary>
        public MSSQLDatabaseTreeEntryDatabase(SQLProDBC dbc, string databaseName) : base(dbc)
        {
            this.DatabaseName = databaseName;

            this.IsExpanded = true;

            this.Children.Add(new MSSQLDatabaseTreeEntrySectionTables(dbc));

            this.Children.Add(new MSSQLDatabaseTreeEntrySectionViews(dbc));

            this.Children.Add(new MSSQLDatabaseTreeEntrySectionProgrammability(dbc));
        }

        /// <summary>
        /// The tree looks up its item template by this name.
        /// </summary>
        public override string StyleName
        {
            get
            {
                return "imageAndLabelTemplate";
            }
        }
        override public string Image
        {
            get
            {
                return this.PathForImageName("DatabaseTree-Database.png");
            }
        }
    }
}
