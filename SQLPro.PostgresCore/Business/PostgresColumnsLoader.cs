/*
 * Loads the column list of one table or view. LoadColumns fills the Postgres_ListColumnsInTable
 * query with the escaped table path and turns each row into a SQLPostgresTableColumn. For a view
 * on a Redshift connection it then appends the rows of a second, Redshift-specific query. The work
 * runs inside a block handed to the connection pool, and the block's error text is copied to the
 * caller's ref parameter after the pool returns.
 */
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.Resources;
namespace SQLPro.PostgresCore.Business
{
    public class PostgresColumnsLoader
    {
        SQLProDBC dbc;

        public PostgresColumnsLoader(SQLProDBC dbc)
        {
            this.dbc = dbc;
        }

        public List<SQLPostgresTableColumn> LoadColumns(IEnumerable<string> tablePath, bool isView, ref string outerErrorMessage)
        {
            var results = new List<SQLPostgresTableColumn>();

            var postgresDBC = (PostgresDatabaseConnectionDetails)dbc;
            var databaseColumnsForTable = string.Empty;

            SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryBlock =
                delegate (SQLProDatabaseClient client, ref string errorMessage)
            {
                // Recreated inside the block so that every run of it starts from an empty list.
                results = new List<SQLPostgresTableColumn>();

                databaseColumnsForTable = dbc.QueryLoader.QueryByTitle("Postgres_ListColumnsInTable");

                var escapedTablePath = PostgresEscaper.Instance.EscapeTablePath(tablePath);
                databaseColumnsForTable = databaseColumnsForTable.Replace("{ESCAPED_TABLE_PATH}", escapedTablePath);

                var resultSet = client.ExecuteQuery(databaseColumnsForTable, ref errorMessage);
                while(resultSet.Next(ref errorMessage))
                {

                    var columnDefault = resultSet.StringForColumn("default_value");
                    // Always empty here, because no sequence lookup is done for these rows.
                    var sequenceName = string.Empty;

                    var columnName = resultSet.StringForColumn("column_name");
                    var isPk = resultSet.BoolForColumn("is_pk");
                    var type = resultSet.StringForColumn("column_type");
                    var isNullable = resultSet.BoolForColumn("is_nullable");

                    var result = new SQLPostgresTableColumn()
                    {
                        ColumnName = columnName,
                        SequenceName = sequenceName,
                        DefaultValue = columnDefault,
                        ParentPath = tablePath,
                        IsPK = isPk,
                        DataType = type,
                        IsNullable = isNullable
                    };

                    results.Add(result);
                }

                // Redshift view columns come from this second query and are added after the first
                // query's rows. These entries leave IsPK at false and SequenceName at null.
                if( isView && postgresDBC.IsRedshift)
                {
                    var sql = this.dbc.QueryLoader.QueryByTitle("Redshift_FieldsForView");
                    // The schema is the first path element and the table is the last, so
                    // ["public", "orders"] fills {SCHEMA_NAME} with public and {TABLE_NAME} with
                    // orders.
                    sql = sql.Replace("{SCHEMA_NAME}", tablePath.First());
                    sql = sql.Replace("{TABLE_NAME}", tablePath.Last());

                    resultSet = client.ExecuteQuery(sql, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        var result = new SQLPostgresTableColumn
                        {
                            ParentPath = tablePath,
                            ColumnName = resultSet.StringForColumn("column_name"),
                            DefaultValue = resultSet.StringForColumn("column_default"),
                            DataType = resultSet.StringForColumn("data_type"),
                            IsNullable = resultSet.BoolForColumn("is_nullable")
                        };

                        results.Add(result);
                    }
                }
            };

            string loadError = string.Empty;
            SQLProDatabaseConnectionPool.ExecuteQuery(executeQueryBlock, dbc, ref loadError, true, false);
            // Results are returned even when loadError is set, so a failed query yields only the
            // rows read before it failed, often none.
            outerErrorMessage = loadError;

            return results;
        }
    }
}
