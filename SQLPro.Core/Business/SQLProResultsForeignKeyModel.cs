/*
 * Defines the callback that hands loaded foreign keys to listeners, and the models it carries.
 * Each key model holds the target table path and an ordered list of local-to-target column pairs,
 * which AddColumnMapping fills after construction. Setters are private, so the path and the list
 * object stay fixed once built, and only the list's contents grow.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SQLPro.Core.Business
{
    /// <summary>
    /// The two id strings let a receiver match the keys to a particular result-set helper and
    /// result set.
    /// </summary>
    public delegate void ForeignKeysLoadedHandler(IEnumerable<SQLProResultsForeignKeyModel> foreignKeys,
                                                  string resultSetHelperId,
                                                  string resultSetId,
                                                  SQLProDBC dbc);

    /// <summary>
    /// A foreign key of a result's table: the table it points to and which local column points to
    /// which column there.
    /// </summary>
    public class SQLProResultsForeignKeyModel
    {
        public IEnumerable<string> TargetTablePath { get; private set; }
        public List<SQLProResultsForeignKeyColumnMapModel> ColumnMapping { get; private set; }

        public SQLProResultsForeignKeyModel(IEnumerable<string> targetTablePath)
        {
            this.TargetTablePath = targetTablePath;
            this.ColumnMapping = new List<SQLProResultsForeignKeyColumnMapModel>();
        }

        /// <summary>
        /// Appends with no duplicate check, so pairs keep the order in which they were added.
        /// </summary>
        public void AddColumnMapping(string localColumn, string targetColumn)
        {
            this.ColumnMapping.Add(new SQLProResultsForeignKeyColumnMapModel(localColumn, targetColumn));
        }
    }

    public class SQLProResultsForeignKeyColumnMapModel
    {
        public string LocalColumn { get; private set; }
        public string TargetColumn { get; private set; }

        public SQLProResultsForeignKeyColumnMapModel(string localColumn, string targetColumn)
        {
            this.LocalColumn = localColumn;
            this.TargetColumn = targetColumn;
        }
    }
}
