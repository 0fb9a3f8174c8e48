/*
 * Leaf tree node for one table column. It holds the table name, column name, type summary and key
 * flag given at construction, and it never loads children or shows a context menu.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using System.Windows.Controls;

namespace SQLPro.SnowflakeCore.DatabaseTree.Tables
{
    internal sealed class SnowflakeDatabaseTreeEntryDatabaseTableColumn : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails
    {
        /// <summary>
        /// The details line is the type summary passed in by the table node, such as pk,
        /// number(38,0), not null.
        /// </summary>
        public string Details => ColumnType;

        public string TableName { get; internal set; }
        public string ColumnName { get; internal set; }
        public string ColumnType { get; internal set; }
        public bool IsPrimaryKey { get; internal set; }

        public sealed override bool CanHaveChildren => false;

        public sealed override string DisplayName => this.ColumnName;

        public sealed override ContextMenu ContextMenu => null;

        public sealed override string Identifier
        {
            get
            {
                return this.GetType().Name + "SnowflakeColumn";
            }
        }

        public sealed override string StyleName => "detailsTemplate";

        public sealed override string Image
        {
            get
            {
                // Primary key columns get a key icon, and all other columns get the plain column
                // icon.
                if (IsPrimaryKey)
                    return this.PathForImageName("DatabaseTree-PK.png");
                else
                    return this.PathForImageName("DatabaseTree-Column.png");
            }
        }

        public SnowflakeDatabaseTreeEntryDatabaseTableColumn(SQLProDBC dbc, string tableName, string columnName, string columnType, bool isPrimaryKey)
            : base(dbc)
        {
            this.TableName = tableName;
            this.ColumnName = columnName;
            this.ColumnType = columnType;
            this.IsPrimaryKey = isPrimaryKey;
        }
    }
}
