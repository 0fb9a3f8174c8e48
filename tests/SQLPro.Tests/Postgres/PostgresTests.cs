/*
 * Integration tests for the Postgres support, run against the fixture's database, which one
 * instance shares across the whole class. They cover connecting, catalogue listing, value reading,
 * script splitting and running, key loading, update generation, table scripting, autocomplete and
 * the saved-connections file. Query and RunScript wrap the pool's callback API and fail or return
 * results in a form tests can assert on. Load turns a query loader's success and failure callbacks
 * into a Task. Some tests change the shared database: customer 2's note, the visit table dropped
 * and rebuilt, and a temporary role.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.PostgresCore.Business;
using SQLPro.PostgresCore.QueryLoaders.Table;
using Xunit;

namespace SQLPro.Tests.Postgres
{
    public class PostgresTests : IClassFixture<PostgresServerFixture>
    {
        private readonly PostgresServerFixture server;

        public PostgresTests(PostgresServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Runs a catalogue query on a pooled client and reads each row's columns, as the tree
        /// entries and the autocomplete helper do.
        /// </summary>
        private static List<string[]> Query(SQLProDBC dbc, string query, uint columnCount)
        {
            var rows = new List<string[]>();
            string error = string.Empty;
            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                var resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    // Each row becomes an array of columnCount strings read by index; for
                    // columnCount 2 a row is [column 0, column 1].
                    rows.Add(Enumerable.Range(0, (int)columnCount).Select(i => resultSet.StringForColumnIndex((uint)i)).ToArray());
                }
            }, dbc, ref error);
            // Any error from the pool or the client fails the calling test here, so callers only
            // ever get rows from a clean run.
            Assert.Equal(string.Empty, error);
            return rows;
        }

        /// <summary>
        /// Splits a script with the connection's splitter and runs its statements on one client.
        /// </summary>
        private static IList<HSDatabaseResultSet> RunScript(SQLProDBC dbc, string script, ref string error)
        {
            IList<HSQueryDetails> queryDetails = null;
            // queryDetails is used straight after this call, so the splitter's callback has to
            // have run by the time SplitQuery returns.
            dbc.CreateQuerySplitter(details => queryDetails = details).SplitQuery(script);

            // Passed by ref, so the client may replace the helper; the result sets are read from
            // whatever the variable holds afterwards.
            var resultSetHelper = new HSDatabaseResultSetHelper();
            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                client.ExecuteQueryDetails(queryDetails, ref resultSetHelper, null, ref errorMessage);
            }, dbc, ref error);
            // Result sets are returned even when error is set, so tests can inspect the statements
            // that ran before a failure.
            return resultSetHelper.ResultSets;
        }

        private static Task<string> Load(HSQueryLoader loader, SQLProDBC dbc)
        {
            var loaded = new TaskCompletionSource<string>();
            // Failure text is wrapped in a plain Exception so that Assert.ThrowsAsync<Exception>,
            // which requires the exact type, matches it.
            loader.BeginLoadingQuery(dbc, query => loaded.SetResult(query), failure => loaded.SetException(new Exception(failure)));
            return loaded.Task;
        }

        [Fact]
        public void ConnectsAndReadsTheVersion_AWrongPasswordIsRefusedWithTheServersMessage()
        {
            var dbc = server.CreateDBC();
            var client = dbc.CreateNewClient();
            string error = string.Empty;
            Assert.True(client.Connect(ref error), error);
            client.Disconnect();
            // Read after Connect, so the version is the one recorded while connecting; the test
            // expects a 15.x server.
            Assert.StartsWith("15.", dbc.PostgresServerVersion);

            error = string.Empty;
            // A fresh set of details with only the password changed, so the failure can only come
            // from authentication.
            Assert.False(server.CreateDBC("not-the-password").CreateNewClient().Connect(ref error));
            Assert.Contains("password authentication failed", error);
        }

        [Fact]
        public void ListsTheDatabasesAndTheTablesViewsAndColumnsOfBothSchemas()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;

            List<string> databases = null;
            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                databases = client.ListDatabases(ref errorMessage).Select(d => d.DatabaseName).ToList();
            }, dbc, ref error);
            Assert.Contains(server.DatabaseName, databases);
            // template0 is a database every server has, so its absence shows the listing filters
            // it out.
            Assert.DoesNotContain("template0", databases);

            // The tables section leaves inherited tables out.
            var tables = new PostgresTableLoader(dbc).LoadTables(false, ref error);
            // Sorted by ordinal comparison so the check does not depend on the query's order;
            // special_item, which inherits from stock.item, is not in the list.
            Assert.Equal(new[] { "sales.customer", "sales.order_line", "sales.visit", "stock.item" },
                tables.Select(t => t.Schema + "." + t.TableName).OrderBy(n => n, StringComparer.Ordinal));

            // The views section's query, read as it reads it.
            var views = Query(dbc, dbc.QueryLoader.QueryByTitle("Postgres_ListDatabaseViews").Replace("{SCHEMA_CLAUSE}", string.Empty), 2);
            // Not sorted, so this also checks the query's own order, and "Big Orders" keeps its
            // space and case.
            Assert.Equal(new[] { "sales.Big Orders", "stock.item_names" }, views.Select(v => v[0] + "." + v[1]));

            var columns = new PostgresColumnsLoader(dbc).LoadColumns(new[] { "sales", "order_line" }, false, ref error);
            // Columns come in table order, with the types reported as the server's names, e.g.
            // bigserial reads back as bigint.
            Assert.Equal(new[] { "id", "customer_id", "warehouse", "item_code", "qty" }, columns.Select(c => c.ColumnName));
            Assert.Equal(new[] { "bigint", "integer", "integer", "text", "integer" }, columns.Select(c => c.DataType));
            Assert.Equal(new[] { true, false, false, false, false }, columns.Select(c => c.IsPK));
            // id is not nullable because it is the primary key, and qty because it is declared NOT
            // NULL.
            Assert.Equal(new[] { false, true, true, true, false }, columns.Select(c => c.IsNullable));
            // A bigserial default is a nextval call on its sequence, so only its start is fixed.
            Assert.StartsWith("nextval(", columns[0].DefaultValue);
            Assert.Equal("1", columns[4].DefaultValue);

            // Called with true for a view, where the calls above pass false for a table.
            var viewColumns = new PostgresColumnsLoader(dbc).LoadColumns(new[] { "sales", "Big Orders" }, true, ref error);
            Assert.Equal(new[] { "id", "qty" }, viewColumns.Select(c => c.ColumnName));
            // error is shared by every call above, so this one check covers all of them.
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public async Task TheColumnsOfAMissingTableReportTheServersError()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;
            // A missing table yields an empty list and the server's message in error rather than
            // an exception.
            Assert.Empty(new PostgresColumnsLoader(dbc).LoadColumns(new[] { "sales", "missing" }, false, ref error));
            Assert.Contains("does not exist", error);

            // The create-script loader reports the same server error through its failure callback.
            var failure = await Assert.ThrowsAsync<Exception>(() => Load(new PostgresScriptCreateTableQueryLoader(new[] { "sales", "missing" }), dbc));
            Assert.Contains("does not exist", failure.Message);
        }

        [Fact]
        public void ValuesAreReadAndWrittenAsTheirTypesNeed()
        {
            var dbc = server.CreateDBC();
            string bytes = PostgresEscaper.Instance.EscapeColumnValue(new byte[] { 0xDE, 0xAD, 0x01 });
            // The escaped bytes go to the server as a literal, and it sends the bytea back in hex
            // output form.
            Assert.Equal(@"\xdead01", Query(dbc, "SELECT " + bytes, 1).Single()[0]);

            string error = string.Empty;
            var numbers = new List<decimal>();
            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                // The server writes numbers the same way whatever the user's language.
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // de-DE uses a comma as its decimal separator, so reading "1.5" with the current
                // culture would give the wrong number.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                using (var resultSet = client.ExecuteQuery("SELECT NULL::numeric, 1.5::numeric", ref errorMessage))
                {
                    resultSet.Next(ref errorMessage);
                    numbers.Add(resultSet.NumberForColumnIndex(0));
                    numbers.Add(resultSet.NumberForColumnIndex(1));
                    // The culture is put back before leaving the callback so later code on this
                    // thread sees the original.
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                }
            }, dbc, ref error);
            Assert.Equal(string.Empty, error);
            // The NULL numeric reads as 0.
            Assert.Equal(new[] { 0m, 1.5m }, numbers);
        }

        [Fact]
        public void APasswordWithASemicolonAndQuotesConnects()
        {
            var dbc = server.CreateDBC();
            // A unique role name keeps runs from clashing on the shared server.
            string role = "sqlpro_role_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string error = string.Empty;
            // In the SQL literal the quote is doubled, so the stored password is a;b'c"d, the same
            // as below.
            RunScript(dbc, "CREATE ROLE " + role + " LOGIN PASSWORD 'a;b''c\"d'", ref error);
            Assert.Equal(string.Empty, error);
            try
            {
                dbc.Username = role;
                dbc.Password = "a;b'c\"d";
                var client = dbc.CreateNewClient();
                Assert.True(client.Connect(ref error), error);
                client.Disconnect();
            }
            finally
            {
                // dbc now holds the temporary role's login, so the role is dropped through new
                // details with the fixture's own credentials.
                RunScript(server.CreateDBC(), "DROP ROLE " + role, ref error);
            }
        }

        [Fact]
        public void InheritedTablesAreListedUnderTheirParent_AndNotKnownBefore94()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;

            // The parent's path is passed to list only the tables that inherit from stock.item.
            var children = new PostgresTableLoader(dbc).LoadTables(true, ref error, null, new List<string> { "stock", "item" });
            Assert.Equal(new[] { "special_item" }, children.Select(t => t.TableName));

            // With a schema filter and no parent, only stock's top-level tables come back.
            var stock = new PostgresTableLoader(dbc).LoadTables(false, ref error, "stock");
            Assert.Equal(new[] { "item" }, stock.Select(t => t.TableName));

            // With the recorded version set below 9.4, the loader no longer splits out inherited
            // tables, so special_item is listed beside its parent.
            dbc.PostgresServerVersion = "9.3.25";
            var before94 = new PostgresTableLoader(dbc).LoadTables(false, ref error, "stock");
            Assert.Equal(new[] { "item", "special_item" }, before94.Select(t => t.TableName));
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public void RunsAScriptStatementByStatementAndStopsAtTheFirstError()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;
            var resultSets = RunScript(dbc,
                "UPDATE stock.item SET price = price WHERE warehouse = 1;\n" +
                "SELECT code, name FROM stock.item ORDER BY code;\n\n" +
                "SELECT * FROM sales.missing;\n" +
                "SELECT 1;", ref error);

            // The script has four statements; the third fails, so the fourth never runs and gives
            // no result set.
            Assert.Equal(3, resultSets.Count);

            Assert.Empty(resultSets[0].ColumnNames);
            // Both items are in warehouse 1, so the no-op UPDATE still affects 2 rows.
            Assert.Equal(2, resultSets[0].NumberOfRowsAffected);
            Assert.Equal("Command completed successfully. (2 rows affected).", Assert.Single(resultSets[0].Messages));

            Assert.Equal(1u, resultSets[1].CalculatedLineNumber);
            Assert.Equal(new[] { "code", "name" }, resultSets[1].ColumnNames);
            Assert.Equal(new[] { "A|Apple", "B|Bread" }, resultSets[1].Rows.Select(r => string.Join("|", r.Values)));
            Assert.Equal("Command completed successfully. (2 results).", Assert.Single(resultSets[1].Messages));

            Assert.Equal(3u, resultSets[2].CalculatedLineNumber);
            Assert.Contains("does not exist", Assert.Single(resultSets[2].Messages));
            // The failure reaches both the statement's own messages and the error returned to the
            // caller.
            Assert.Contains("does not exist", error);
        }

        [Fact]
        public void LoadsThePrimaryAndForeignKeysOfAResultsTable()
        {
            var dbc = server.CreateDBC();
            var helper = dbc.ResultSetQueryDetailsHelper;

            // The path is taken from the FROM clause, and the WHERE part is ignored.
            var tablePath = helper.TablePathFromQuery("SELECT * FROM sales.order_line WHERE qty > 1", dbc);
            Assert.Equal(new[] { "sales", "order_line" }, tablePath);
            Assert.Equal(new[] { "id" }, helper.LoadPrimaryKeys(tablePath, dbc));
            // Composite keys come back in key order, warehouse before code.
            Assert.Equal(new[] { "warehouse", "code" }, helper.LoadPrimaryKeys(new List<string> { "stock", "item" }, dbc));

            // Sorted by target path so the two keys are checked in a fixed order.
            var foreignKeys = helper.LoadForeignKeys(tablePath, dbc).OrderBy(k => string.Join(".", k.TargetTablePath)).ToList();
            Assert.Equal(new[] { "sales.customer", "stock.item" }, foreignKeys.Select(k => string.Join(".", k.TargetTablePath)));
            Assert.Equal(new[] { "customer_id=id" }, foreignKeys[0].ColumnMapping.Select(m => m.LocalColumn + "=" + m.TargetColumn));
            // The two-column key maps each column in constraint order, including item_code to
            // code.
            Assert.Equal(new[] { "warehouse=warehouse", "item_code=code" }, foreignKeys[1].ColumnMapping.Select(m => m.LocalColumn + "=" + m.TargetColumn));
        }

        [Fact]
        public void EditsACellThroughTheGeneratedUpdate()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;

            // As the results grid's update helper prepares it: the table's columns, the row as read,
            // and the edited cell marked.
            var editRowHelper = dbc.CreateEditRowHelper();
            editRowHelper.TablePath = new List<string> { "sales", "customer" };
            // Only the listed columns are loaded; the row values below are set as strings, as read
            // from the grid.
            editRowHelper.LoadTableColumns(new List<string> { "id", "name", "note" }, ref error);
            Assert.Equal(string.Empty, error);

            var row = new Dictionary<string, object> { { "id", "2" }, { "name", "Bob" }, { "note", null } };
            foreach (var column in editRowHelper.TableColumns)
            {
                column.InitialColumnValue = row[column.ColumnName];
                column.ColumnCurrentValue = row[column.ColumnName];
            }
            var note = editRowHelper.TableColumns.Single(c => c.ColumnName == "note");
            note.ColumnCurrentValue = "Bob's note";
            note.HasBeenModified = true;

            string update = editRowHelper.GenerateUpdate();
            // Only the modified column is set, its quote is doubled, and the WHERE uses the
            // primary key id, which is written unquoted.
            Assert.Equal("UPDATE\r\n\tsales.customer\r\nSET\r\n\tnote = 'Bob''s note'\r\nWHERE\r\n\tid = 2;", update);

            var resultSets = RunScript(dbc, update, ref error);
            Assert.Equal(string.Empty, error);
            // Running the generated statement changes exactly one row, and the new value is read
            // back afterwards; this leaves customer 2's note changed for later tests.
            Assert.Equal(1, Assert.Single(resultSets).NumberOfRowsAffected);
            Assert.Equal("Bob's note", Query(dbc, "SELECT note FROM sales.customer WHERE id = 2", 1).Single()[0]);
        }

        [Fact]
        public void EditsInTwoRowsGiveEachRowAnUpdateOfItsOwnEditedColumns()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;
            // The result set read here is the one the update helper edits.
            var resultSet = RunScript(dbc, "SELECT id, name, note FROM sales.customer ORDER BY id", ref error).Single();

            // As the results grid records edits: name in the first row, note in the second.
            var updateHelper = new SQLPro.Core.Business.EditResults.HSResultSetUpdateValueHelper(resultSet, dbc, new List<string> { "sales", "customer" });
            updateHelper.SetCellValue("Anna", "Ann", 1, 0);
            updateHelper.SetCellValue("renewed", null, 2, 1);

            string update = updateHelper.GenerateUpdateStatement(ref error);
            Assert.True(string.IsNullOrEmpty(error), error);
            // Each edited row gets its own UPDATE with just its changed column, keyed by its id,
            // and the statements are separated by a blank line.
            Assert.Equal("UPDATE\r\n\tsales.customer\r\nSET\r\n\tname = 'Anna'\r\nWHERE\r\n\tid = 1;\r\n\r\n" +
                "UPDATE\r\n\tsales.customer\r\nSET\r\n\tnote = 'renewed'\r\nWHERE\r\n\tid = 2;", update);
        }

        [Fact]
        public void AnUpdateOfATableWithoutPrimaryKeyMatchesEveryColumn()
        {
            var dbc = server.CreateDBC();
            string error = string.Empty;

            var editRowHelper = dbc.CreateEditRowHelper();
            editRowHelper.TablePath = new List<string> { "sales", "Big Orders" };
            // A null column list loads every column of the view.
            editRowHelper.LoadTableColumns(null, ref error);
            foreach (var column in editRowHelper.TableColumns)
            {
                column.InitialColumnValue = column.ColumnName == "id" ? "2" : null;
                column.ColumnCurrentValue = column.ColumnName == "id" ? "2" : "21";
                column.HasBeenModified = column.ColumnName == "qty";
            }

            // With no primary key, the WHERE matches every column by its initial value: id = 2,
            // and qty, whose initial value is null, as IS NULL.
            Assert.Equal("UPDATE\r\n\tsales.\"Big Orders\"\r\nSET\r\n\tqty = 21\r\nWHERE\r\n\tid = 2 AND qty IS NULL;", editRowHelper.GenerateUpdate());

            // Only whole-number types are written without quotes.
            editRowHelper.TableColumns = new[] { ("id", "integer", "3"), ("every", "interval", "1 day"), ("place", "point", "(1,2)"), ("ids", "integer[]", "{1,2}") }
                .Select(c => new SQLPro.Core.Business.EditResults.HSEditRowColumn { ColumnName = c.Item1, ColumnType = c.Item2, InitialColumnValue = c.Item3, ColumnCurrentValue = c.Item3, HasBeenModified = c.Item1 != "id", IsPrimaryKey = c.Item1 == "id" }).ToList();
            // id, marked as primary key, is the only WHERE term, and interval, point and array
            // values are all quoted.
            Assert.Equal("UPDATE\r\n\tsales.\"Big Orders\"\r\nSET\r\n\tevery = '1 day',\r\n\tplace = '(1,2)',\r\n\tids = '{1,2}'\r\nWHERE\r\n\tid = 3;", editRowHelper.GenerateUpdate());
        }

        [Fact]
        public async Task ScriptsCreateAndDropOfATable_AndTheScriptBuildsItAgain()
        {
            var dbc = server.CreateDBC();
            var tablePath = new[] { "sales", "visit" };

            string create = await Load(new PostgresScriptCreateTableQueryLoader(tablePath), dbc);
            // id comes back as serial from its sequence default and is NOT NULL as part of the
            // key; the key keeps its declared (day, id) order.
            Assert.Equal("CREATE TABLE sales.visit (\r\n\tid serial NOT NULL,\r\n\tday date NOT NULL DEFAULT CURRENT_DATE,\r\n\t\"Note\" text,\r\n\tPRIMARY KEY (day, id)\r\n);", create);
            Assert.Equal("DROP TABLE sales.visit;", await Load(new PostgresScriptDropTableQueryLoader(tablePath), dbc));

            string dropAndCreate = await Load(new PostgresScriptDropAndCreateTableQueryLoader(tablePath), dbc);
            // The combined script is the drop statement, a line break, then the create script.
            Assert.Equal("DROP TABLE sales.visit;\r\n" + create, dropAndCreate);

            string error = string.Empty;
            // Running it drops and rebuilds visit, giving one result set per statement.
            Assert.Equal(2, RunScript(dbc, dropAndCreate, ref error).Count);
            Assert.Equal(string.Empty, error);
            // Scripting the rebuilt table gives the same text, so the script reproduces the table.
            Assert.Equal(create, await Load(new PostgresScriptCreateTableQueryLoader(tablePath), dbc));
        }

        [Fact]
        public void AutocompleteEntriesNameTheSchemasTablesAndColumns()
        {
            var dbc = server.CreateDBC();

            // Read as the autocomplete helper reads them: schema, table and column in columns 1 to 3.
            var entries = Query(dbc, dbc.QueryLoader.QueryByTitle("List_EntriesForAutocomplete"), 4);
            // Entries repeat the schema once per table and column, so Distinct reduces them to the
            // two schemas.
            Assert.Equal(new[] { "sales", "stock" }, entries.Select(e => e[1]).Distinct().OrderBy(s => s));
            Assert.Contains("Big Orders", entries.Select(e => e[2]));
            Assert.Contains("item_code", entries.Select(e => e[3]));
        }

        [Fact]
        public void SavedConnectionsAreAddedReadBackAndRemovedThroughTheEncryptedFile()
        {
            // The file is kept in the application data folder, which the tests give a folder of their own.
            var recentConnections = new PostgresRecentConnectionHelper();
            var dbc = server.CreateDBC();
            dbc.Alias = "Shop";
            dbc.RememberPassword = true;
            recentConnections.AddNewDBC(dbc);

            string file = File.ReadAllText(Path.Combine(SQLProRecentConnectionHelper.BasePath, "PostgresConnections.json"));
            // The alias does not appear in the file in plain text.
            Assert.DoesNotContain("Shop", file);

            var saved = Assert.IsType<PostgresDatabaseConnectionDetails>(Assert.Single(recentConnections.DBCs()));
            // Every field, including the remembered password, reads back as it was saved.
            Assert.Equal(new object[] { dbc.ConnectionId, "Shop", dbc.Host, dbc.Port, dbc.Username, dbc.Password, dbc.Database, true },
                new object[] { saved.ConnectionId, saved.Alias, saved.Host, saved.Port, saved.Username, saved.Password, saved.Database, saved.RememberPassword });

            saved.Alias = "Shop (read only)";
            // The update replaces the saved entry with the same ConnectionId instead of adding
            // another.
            recentConnections.UpdateDBC(saved);
            Assert.Equal("Shop (read only)", Assert.Single(recentConnections.DBCs()).Alias);

            recentConnections.RemoveDBCByID(dbc.ConnectionId);
            Assert.Empty(recentConnections.DBCs());
        }

        [Fact]
        public void WithoutAReadableConnectionsFileNothingIsOverwritten()
        {
            var recentConnections = new PostgresRecentConnectionHelper();
            string path = Path.Combine(SQLProRecentConnectionHelper.BasePath, "PostgresConnections.json");
            var dbc = server.CreateDBC();
            dbc.ConnectionId = "none";

            // No file: nothing to update or remove.
            File.Delete(path);
            recentConnections.UpdateDBC(dbc);
            recentConnections.RemoveDBCByID("none");
            // Neither call creates the file when there is none.
            Assert.False(File.Exists(path));

            // A file that does not load keeps the connections it holds.
            File.WriteAllText(path, "not a connections file");
            recentConnections.AddNewDBC(dbc);
            // Adding to a file that does not load leaves its contents untouched.
            Assert.Equal("not a connections file", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void AStatementRunWithoutAConnectionReportsTheMissingConnection()
        {
            // The client is created but never connected.
            var client = new PostgresClient(server.CreateDBC());
            var results = new HSDatabaseResultSetHelper();
            string error = null;

            client.ExecuteQueryDetails(new[] { new HSQueryDetails { TargetQuery = "SELECT 1" } }, ref results, null, ref error);

            Assert.False(string.IsNullOrEmpty(error));
            // The error goes both to the caller and into a single result set as its only message.
            Assert.Equal(new[] { error }, Assert.Single(results.ResultSets).Messages);
        }

        [Fact]
        public void TheSampleConnectionIsOfferedAsASampleConnection()
        {
            var sampleHelper = new PostgresSampleHelper();
            List<SQLProSampleDatabaseModel> offered = null;
            sampleHelper.OnSampleDatabasesLoaded += samples => offered = samples;
            // The assertions come right after this call, so the event has to have been raised by
            // the time it returns; otherwise offered is still null.
            sampleHelper.BeginSearchingForSampleDatabases();

            var dbc = Assert.IsType<PostgresDatabaseConnectionDetails>(Assert.Single(offered).dbc);
            Assert.True(dbc.IsSampleDBC);
            // The sample uses the standard PostgreSQL port 5432.
            Assert.Equal(new object[] { "PostgresSampleConnection", "Booktown", 5432u, "booktown" },
                new object[] { dbc.ConnectionId, dbc.Alias, dbc.Port, dbc.Database });
        }
    }
}
