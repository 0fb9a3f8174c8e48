/*
 * Plain data record for one table or view column as read by PostgresColumnsLoader, with ParentPath
 * holding the owning table's path.
 */
using System.Collections.Generic;

namespace SQLPro.PostgresCore.Business 
{
    public class SQLPostgresTableColumn
    {
        public IEnumerable<string> ParentPath { get; set; }

        public string ColumnName { get; set; }

        public string SequenceName { get; set; }

        public string DataType { get; set; }

        public string DefaultValue { get; set; }

        public bool IsPK { get; set; }

        public bool IsNullable { get; set; }
    }
}
