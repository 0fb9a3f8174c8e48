/*
 * Represents one column leaf under a table in the database tree. It holds the table name, the
 * column name, a preformatted detail string and a primary-key flag. It has no children and no
 * context menu. It shows its detail string through Details using the details template, and picks a
 * key or column icon from the primary-key flag.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using System.Windows.Controls;

namespace SQLPro.MSSQLCore.DatabaseTree.Tables
{
    internal sealed class MSSQLDatabaseTreeEntryDatabaseTableColumn : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails
    {
        public override sealed string DisplayName => ColumnName;

        /// <summary>
        /// Returns ColumnType, which the table entry fills with the full joined detail text such as
        /// "PK, int, not null", not just the type.
        /// </summary>
        public string Details => ColumnType;

        #region Public Properties

        /// <summary>
        /// The table name.
        /// </summary>
        public string TableName { get; internal set; }

        /// <summary>
        /// The column name.
        /// </summary>
        public string ColumnName { get; internal set; }

        /// <summary>
        /// The column type.
        /// </summary>
        public string ColumnType { get; internal set; }


        /// <summary>
        /// Is this the primary key.
        /// </summary>
        public bool IsPrimaryKey { get; internal set; }

        #endregion Public Properties

        #region SQLProDatabaseTreeBaseEntry Members

        /// <summary>
        /// Does this entry load children
        /// </summary>
        public sealed override bool CanHaveChildren => false;

        public sealed override ContextMenu ContextMenu { get { return null; } }

        public sealed override string Identifier
        {
            get
            {
                return $"{this.GetType().Name}TODO --- server";
            }
        }

        public sealed override string StyleName => "detailsTemplate";

        public sealed override string Image
        {
            get
            {
                // Key columns get the PK icon, and all other columns get the plain column icon.
                if (IsPrimaryKey)
                {
                    return PathForImageName("DatabaseTree-PK.png");
                }

                return PathForImageName("DatabaseTree-Column.png");
            }
        }

        #endregion SQLProDatabaseTreeBaseEntry Members

        public MSSQLDatabaseTreeEntryDatabaseTableColumn(SQLProDBC dbc, string tableName, string columnName, string columnType, bool isPrimaryKey) : base(dbc)
        {
            this.TableName = tableName;
            this.ColumnName = columnName;
            this.ColumnType = columnType;
            this.IsPrimaryKey = isPrimaryKey;
        }
    }
}
