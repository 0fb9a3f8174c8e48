/*
 * Checks two parts of result handling: how the cell-edit helper moves a pending edit when rows are
 * removed, and how loading a result's keys reports them through static events that carry the ids
 * of the run and the result. OrdersKeys answers the key lookups with a fixed table path and fixed
 * keys, and TestConnection hands it out as its query-details helper. The key test attaches its
 * handlers to the static events before starting the loads and detaches them in finally, so later
 * tests do not receive these events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class ResultKeysTests
    {
        // Answers as an engine does for "SELECT * FROM sales.orders": the table has the key "id"
        // and one foreign key to sales.customers.
        private sealed class OrdersKeys : ISQLProResultSetQueryDetailsHelper
        {
            /// <summary>
            /// Any query without "orders" gets a null path, so the load for "SELECT 1" is expected
            /// to report no keys at all.
            /// </summary>
            public IList<string> TablePathFromQuery(string query, SQLProDBC dbc) =>
                query.Contains("orders") ? new List<string> { "sales", "orders" } : null;

            public IList<string> LoadPrimaryKeys(IList<string> tablePath, SQLProDBC dbc) => new List<string> { "id" };

            public IList<SQLProResultsForeignKeyModel> LoadForeignKeys(IList<string> tablePath, SQLProDBC dbc)
            {
                var foreignKey = new SQLProResultsForeignKeyModel(new[] { "sales", "customers" });
                foreignKey.AddColumnMapping("customer_id", "id");
                return new List<SQLProResultsForeignKeyModel> { foreignKey };
            }
        }

        [Fact]
        public void RemovingRowsMovesAnEditUpByTheRemovedRowsAboveIt()
        {
            var edits = new HSResultSetUpdateValueHelper(new HSDatabaseResultSet(), null, new List<string> { "t" });
            edits.SetCellValue("new", "old", 0, 3);

            // Row 1 lies above the edited row 3 and row 5 lies below it, so only one removal
            // counts: 3 - 1 = 2.
            edits.RemoveRows(new List<uint> { 1, 5 });

            Assert.Equal(2u, Assert.Single(edits.Entries).Row);
            Assert.True(edits.IsRowModified(2));
        }

        [Fact]
        public void TheKeysOfAResultsTableAreToldWithTheIdsOfTheRunAndTheResult()
        {
            var connection = new TestConnection() { ConnectionId = "keys-test", QueryDetailsHelper = new OrdersKeys() };
            var run = new HSDatabaseResultSetHelper();
            var result = new HSDatabaseResultSet() { ExecutedQuery = "SELECT * FROM sales.orders" };
            var other = new HSDatabaseResultSet() { ExecutedQuery = "SELECT 1" };

            var primaryKeys = new List<string>();
            var foreignKeys = new List<string>();
            using (var done = new ManualResetEventSlim())
            {
                // A call that carries another run's or result's ids gets "?" appended, so a
                // mismatch shows up in the compared strings instead of passing unnoticed.
                PrimaryKeysLoadedHandler onPrimary = (tablePath, columns, runId, resultId, dbc) =>
                    primaryKeys.Add(string.Join(".", tablePath) + ":" + string.Join(",", columns) + (runId == run.Id && resultId == result.Id ? "" : "?"));
                ForeignKeysLoadedHandler onForeign = (keys, runId, resultId, dbc) =>
                {
                    foreach (var key in keys)
                        foreach (var column in key.ColumnMapping)
                            foreignKeys.Add(column.LocalColumn + "->" + string.Join(".", key.TargetTablePath) + "." + column.TargetColumn);
                    // Set after the foreign keys arrive, which the test treats as the last event
                    // of a load.
                    done.Set();
                };
                SQLProResultSetQueryDetailsHelper.OnPrimaryKeysLoaded += onPrimary;
                SQLProResultSetQueryDetailsHelper.OnForeignkeysLoaded += onForeign;
                try
                {
                    // The load for the result without a table path starts first, so any event it
                    // wrongly raised would be caught by the checks below.
                    SQLProResultSetQueryDetailsHelper.BeginLoadingQueryDetails(run, other, connection);
                    SQLProResultSetQueryDetailsHelper.BeginLoadingQueryDetails(run, result, connection);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                    // The pause gives any stray event from the other load time to arrive before
                    // the lists are compared.
                    Thread.Sleep(200);
                }
                finally
                {
                    SQLProResultSetQueryDetailsHelper.OnPrimaryKeysLoaded -= onPrimary;
                    SQLProResultSetQueryDetailsHelper.OnForeignkeysLoaded -= onForeign;
                }
            }

            Assert.Equal(new[] { "sales.orders:id" }, primaryKeys);
            Assert.Equal(new[] { "customer_id->sales.customers.id" }, foreignKeys);
        }
    }
}
