/*
 * Reads the foreign keys of one PostgreSQL table into PostgresForeignKeyModel objects for the
 * table designer. The constructor stores the table path. LoadForeignKeys resolves the database,
 * schema and table from that path, fills the placeholders of the stored
 * "Table_ForeignKeysForDesigner" query, and runs it through the connection pool on a clone of the
 * given connection details. It parses each row's constraint definition with one shared regular
 * expression and merges rows that share a constraint name into one model, whose column mappings
 * grow row by row.
 */
namespace SQLPro.PostgresCore.AlterTable
{
	using System;
	using System.Collections.Generic;
    using System.Linq;
	using Business;
	using Core.Business;
    using System.Text.RegularExpressions;

    public class PostgresAlterForeignKeysLogic
    {
        /// <summary>
        /// Captures three groups from a constraint definition: group 1 is the local column list
        /// inside the parentheses after FOREIGN KEY, group 2 is the text after REFERENCES up to the
        /// next opening parenthesis (the target table), and group 3 is the target column list; case
        /// is ignored.
        /// </summary>
        private static Regex FKRegularExpression;

        /// <summary>
        /// Holds one to three names: database, schema and table; schema and table; or only the
        /// table. The last element is always used as the table name.
        /// </summary>
        private IList<String> TablePath { get; set; }
        private SQLProDBC DBC { get; set; }

        static PostgresAlterForeignKeysLogic()
        {
            FKRegularExpression = new Regex(@"FOREIGN\s+KEY\s+\(([^\)]+)\)\s+REFERENCES\s+([^(]+)\(([^\)]+)\)\s*", RegexOptions.IgnoreCase);
        }

        public PostgresAlterForeignKeysLogic(IList<string> tablePath, SQLProDBC dbc)
        {
            this.TablePath = tablePath;
            this.DBC = dbc;
        }

        public IList<PostgresForeignKeyModel> LoadForeignKeys(ref string error, SQLProDBC dbc)
        {
            IDictionary<string, PostgresForeignKeyModel> results = new Dictionary<string, PostgresForeignKeyModel>();

            string databaseName = dbc.Database;
            // A one-element path falls back to this PostgreSQL expression, the first schema on the
            // current search path, which goes into the query unquoted.
            string tableSchemaEscaped = "(current_schemas(false))[1]";

            // We need to see if the table path is of length 2 or 3
            // If 3, the first item is the database. If the database name
            // is different than the selected, connect to this database instead.
            if (this.TablePath.Count == 3)
            {
                databaseName = this.TablePath.First();
                tableSchemaEscaped = this.TablePath[1];
            }
            else if (this.TablePath.Count == 2)
            {
                tableSchemaEscaped = this.TablePath[0];
            }
            var tableName = this.TablePath.Last();

            SQLProDatabaseConnectionPool.ExecuteQueryBlock block =
                delegate (SQLProDatabaseClient client, ref string errorMessage)
                {
                    // The lambda reassigns the captured results variable each time the block runs,
                    // and the return statement reads that same variable, so only rows from the
                    // last run are returned.
                    results = new Dictionary<string, PostgresForeignKeyModel>();
                    
                    var query = dbc.QueryLoader.QueryByTitle("Table_ForeignKeysForDesigner");

                    // When tableSchema is a query, it shouldn't' be quoted as a string.
                    if (tableSchemaEscaped.StartsWith("("))
                    {
                        // The quotes around the placeholder are replaced as well, so the server
                        // evaluates the expression instead of comparing it as text.
                        query = query.Replace("'{TABLE_SCHEMA}'", tableSchemaEscaped); 
                    }
                    else
                    {
                        // A plain schema name ends up inside a quoted literal, so single quotes
                        // are doubled: my'schema becomes my''schema.
                        query = query.Replace("{TABLE_SCHEMA}", tableSchemaEscaped.Replace("'", "''"));
                    }
                    query = query.Replace("{TABLE_NAME}", (tableName ?? string.Empty).Replace("'", "''"));
                    query = query.Replace("{ESCAPED_TABLE_PATH}",
                        PostgresEscaper.Instance.EscapeTablePath(this.TablePath));

                    DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        var constraintName = resultSet.StringForColumn("conname");
                        if (string.IsNullOrEmpty(constraintName))
                            continue;

                        var constraintDefinition = resultSet.StringForColumn("condef");
                        var comment = string.Empty;
                        if (resultSet.ColumnNames.Contains("comment"))
                            comment = resultSet.StringForColumn("comment");

                        /* One row per column pair on key. Get the source and target defs.
                         CONSTRAINT dynamic_type4_dr_98_65530_dr88_fkey FOREIGN KEY (dynamic_type4_id_dr98_327655360_232)
                            REFERENCES schema_99.dynamic_type4_99 (id)
                             MATCH SIMPLE
                             ON UPDATE CASCADE
                             ON DELETE CASCADE
                         */
                        Match match = FKRegularExpression.Match(constraintDefinition);

                        var sourceColumnString = match.Groups[1].Value;
                        var targetTable = match.Groups[2].Value;
                        var targetColumnString = match.Groups[3].Value;

                        var sourceColumns = sourceColumnString.Split(',').Select(c => c.Trim()).ToList();
                        var targetColumns = targetColumnString.Split(',').Select(c => c.Trim()).ToList();
                        // "public.orders" splits into ["public", "orders"], while a bare "orders"
                        // stays a single element.
                        var targetTableSchemaTable = targetTable.Split('.').ToList();

                        // if only one, we need to fake the schema.
                        if (1 == targetTableSchemaTable.Count)
                        {
                            // Only a two-element path supplies its schema here; with a one- or
                            // three-element path a bare target keeps a single element.
                            if (2 == TablePath.Count)
                            {
                                targetTableSchemaTable.Insert(0, TablePath.FirstOrDefault());
                            }
                        }

                        // find this in our result set (this is needed because it's multi-column)
                        PostgresForeignKeyModel resultItem = null;
                        // A multi-column key can span several rows with the same constraint name,
                        // so later rows reuse the model created by the first row.
                        if (results.ContainsKey(constraintName))
                            resultItem = results[constraintName];

                        if (resultItem == null)
                        {
                            resultItem = new PostgresForeignKeyModel();
                            results[constraintName] = resultItem;
                            resultItem.KeyName = constraintName;
                            resultItem.LocalTable = this.TablePath;
                            resultItem.TargetTable = targetTableSchemaTable;
                            // If onupdate or ondelete is empty, set to no action.
                            resultItem.OnUpdate = resultSet.StringForColumn("update_rule");
                            resultItem.OnDelete = resultSet.StringForColumn("delete_rule");
                            if(string.IsNullOrEmpty(resultItem.OnUpdate))
                                resultItem.OnUpdate = "No action";
                            if (string.IsNullOrEmpty(resultItem.OnDelete))
                                resultItem.OnDelete = "No action";
                        }

                        // Pairs are matched by position, so FOREIGN KEY (a, b) REFERENCES t(x, y)
                        // gives a→x and b→y; nothing is added when the two lists differ in length.
                        if (targetColumns.Count() == sourceColumns.Count())
                        {
                            // Existing mappings are copied with Clone, the new pairs are appended,
                            // and the resulting list replaces the model's ColumnMapping.
                            IList<PostgresForeignKeyColumnMapModel> columnMapping = resultItem.ColumnMapping.Select(e =>
                                                            e.Clone()).ToList();

                            if (columnMapping == null)
                                columnMapping = new List<PostgresForeignKeyColumnMapModel>();

                            for (int i = 0; i < targetColumns.Count(); i++)
                            {
                                var colModel = new PostgresForeignKeyColumnMapModel();
                                colModel.LocalColumn = sourceColumns[i];
                                colModel.TargetColumn = targetColumns[i];
                                columnMapping.Add(colModel);
                            }
                            resultItem.ColumnMapping = columnMapping;
                        }
                    }
                };

            // The clone carries the database name resolved from the path, which may differ from
            // dbc.Database when the path has three elements.
            SQLProDBC dbcClone = dbc.Clone();
            dbcClone.Database = databaseName;

            SQLProDatabaseConnectionPool.ExecuteQuery(block, dbcClone, ref error, true, false);

            return results.Values.ToList();
        }
    }
}
