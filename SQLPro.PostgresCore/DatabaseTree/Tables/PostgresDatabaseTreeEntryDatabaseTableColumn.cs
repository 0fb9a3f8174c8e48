/*
 * Represents one table or view column as a leaf in the database tree. It holds the name, type, key
 * and nullability values its parent node passes in and turns them into a label, an icon and a
 * details string. It has no children and no context menu.
 */
namespace SQLPro.PostgresCore.DatabaseTree.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using SQLPro.Core.Business;

    internal sealed class PostgresDatabaseTreeEntryDatabaseTableColumn : SQLProDatabaseTreeEntry, Jalsanix.Core.UI.ISQLProDatabaseTreeEntryDetails
    {
        /// <summary>
        /// Parts are joined in a fixed order: "pk" only for primary keys, then the lowercased type,
        /// then nullability. For example, a non-nullable INTEGER primary key gives "pk, integer,
        /// not null". ColumnType must be non-null, or ToLower throws.
        /// </summary>
        public String Details
        {
            get
            {
                var details = new List<String>();
                if (IsPrimaryKey) details.Add("pk");

                details.Add(ColumnType.ToLower());

                details.Add(IsNullable ? "null" : "not null");

                return String.Join(", ", details);
            }
        }

        public String TableName { get; internal set; }
        public String ColumnName { get; internal set; }
        public String ColumnType { get; internal set; }
        public Boolean IsPrimaryKey { get; internal set; }
        public Boolean IsNullable { get; internal set; }
        public override sealed bool CanHaveChildren => false;

        public override sealed String DisplayName
        {
            get
            {
                return ColumnName;
            }
        }

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                // Returning null means right-clicking a column shows no menu.
                return null;
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{GetType().Name}TODO --- server";
            }
        }
        public override sealed string StyleName => "detailsTemplate";
        public override sealed string Image
        {
            get
            {
                // Primary-key columns get their own icon, and all other columns share the generic
                // column icon.
                if (IsPrimaryKey)
                    return PathForImageName("DatabaseTree-PK.png");
                return PathForImageName("DatabaseTree-Column.png");
            }
        }
        public PostgresDatabaseTreeEntryDatabaseTableColumn(SQLProDBC dbc, String tableName, String columnName, String columnType, Boolean isPrimaryKey, Boolean isNullable) : base(dbc)
        {
            TableName = tableName;
            ColumnName = columnName;
            ColumnType = columnType;
            IsPrimaryKey = isPrimaryKey;
            IsNullable = isNullable;
        }
    }
}
