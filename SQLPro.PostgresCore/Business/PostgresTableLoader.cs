/*
 * Lists the tables of a PostgreSQL database as PostgresTable entries, each holding a
 * schema-and-table path plus the table's OID. LoadTables may first run a lookup that turns
 * parentTablePath into the parent table's OID. It then runs one of two stored listing queries
 * through the connection pool, chosen by whether the server supports inherited tables, with an
 * optional schema filter. Rows are filtered by inheritance and by the parent OID before they are
 * added.
 */
using Jalsanix.Core;
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresTable
    {
        public List<string> TablePath { get; set; }
        /// <summary>
        /// Both properties read the path list, so it must be set and non-empty; paths built by this
        /// loader always have two elements.
        /// </summary>
        public string Schema { get { return TablePath.First(); } }
        public string TableName { get { return TablePath.Last(); } }
        public string OID { get; set; }
    }

    public class PostgresTableLoader
    {
        PostgresDatabaseConnectionDetails dbc;

        public PostgresTableLoader(PostgresDatabaseConnectionDetails dbc)
        {
            this.dbc = dbc;
        }

        public List<PostgresTable> LoadTables(bool allowInherited, ref string errorMessage, string parentSchema = null, List<string> parentTablePath = null)
        {
            List<PostgresTable> results = new List<PostgresTable>();
            string databaseTablesQuery = String.Empty;

            HSLogHelper.LogInfo("SQLPostgresTableLoader::loadTablesInSchema loading.");

            // Determines if the database does or doesn't support inherited tables.
            var supportsInheritedTables = dbc.SupportsInheritedTables;

            var parentTableOID = string.Empty;
            if (parentTablePath != null && parentTablePath.Any())
            {
                // Any non-empty value turns on the parent filter below. If the lookup returns no
                // row this value stays, and only rows whose fourth column reads Unknown pass.
                parentTableOID = "Unknown";

                // If we have a table path let's fetch the OID for it. This
                // will help us match inherited tables only.
                var getTableOIDQuery = string.Format(@"SELECT (quote_ident('{0}') || '.' || quote_ident('{1}'))::regclass::oid",
                    (parentTablePath.First() ?? string.Empty).Replace("'", "''"),
                    (parentTablePath.Last() ?? string.Empty).Replace("'", "''"));

                // Both names are quote-escaped and passed to quote_ident, then cast through
                // regclass to oid: ["public", "pets"] becomes quote_ident('public') || '.' ||
                // quote_ident('pets'). A one-element path uses its only name for both parts.
                SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string eqbErrorMessage)
                {
                    var resultSet = client.ExecuteQuery(getTableOIDQuery, ref eqbErrorMessage);

                    while (resultSet.Next(ref eqbErrorMessage))
                    {
                        // If several rows come back, the last one wins.
                        parentTableOID = resultSet.StringForColumnIndex(0);
                    }
                }, dbc, ref errorMessage, true, false);
            }

            SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string eqbErrorMessage)
            {
                databaseTablesQuery = dbc.QueryLoader.QueryByTitle("Postgres_ListDatabaseTables");

                // Versions of Postgres 9.3 and older need a different query.
                if (!supportsInheritedTables)
                {
                    databaseTablesQuery = dbc.QueryLoader.QueryByTitle("Postgres_ListDatabaseTablesPre9.4");
                }

                DatabaseResultSet tablesResultSet;

                if (!string.IsNullOrEmpty(parentSchema))
                {
                    var schemaClause = string.Format("AND table_schema = '{0}'", parentSchema.Replace("'", "''"));
                    // A parentSchema of "sales" gives "AND table_schema = 'sales'"; when there is
                    // no schema, the placeholder is removed instead.
                    databaseTablesQuery = databaseTablesQuery.Replace("{SCHEMA_CLAUSE}", schemaClause);
                }
                else
                {
                    databaseTablesQuery = databaseTablesQuery.Replace("{SCHEMA_CLAUSE}", "");
                }

                // Clearing first keeps a rerun of the block from adding the same tables twice.
                results.Clear();
                tablesResultSet = client.ExecuteQuery(databaseTablesQuery, ref eqbErrorMessage);

                while (tablesResultSet.Next(ref eqbErrorMessage))
                {
                    string schemaName = tablesResultSet.StringForColumnIndex(0);
                    string tableName = tablesResultSet.StringForColumnIndex(1);
                    var tableOid = tablesResultSet.StringForColumnIndex(2);
                    // Columns are read by position: schema, table, OID, and fourth the parent's
                    // OID for an inherited table, empty otherwise. With a non-empty parent OID and
                    // allowInherited false, the two filters below drop every row.
                    var inheritedTable = tablesResultSet.StringForColumnIndex(3);

                    // Filter out any inherited tables if not allowed.
                    if (!allowInherited && !string.IsNullOrEmpty(inheritedTable))
                        continue;

                    // Only keep tables inheriting from the requested parent.
                    if (!string.IsNullOrEmpty(parentTableOID) && !parentTableOID.Equals(inheritedTable, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (string.IsNullOrEmpty(schemaName))
                    {
                        HSLogHelper.LogWarningFormat("SQLPostgresTableLoader - Failed to get schemaName. Skipping table: {0}.", !string.IsNullOrEmpty(tableName) ? tableName : "<null>");
                        continue;
                    }

                    // Each kept table is stored as a two-element path, schema first.
                    results.Add(new PostgresTable() { TablePath = new List<String> { schemaName, tableName }, OID = tableOid });
                }
            }, dbc, ref errorMessage, true, false);

            // Both queries write to the same errorMessage, so an error from the OID lookup also
            // skips this log.
            if (string.IsNullOrEmpty(errorMessage))
            {
                HSLogHelper.LogInfo(string.Format("PostgresDatabaseTreeEntrySectionTables::loadTables finished loading with {0} tables.", results.Count));
            }

            return results;
        }
    }
}
