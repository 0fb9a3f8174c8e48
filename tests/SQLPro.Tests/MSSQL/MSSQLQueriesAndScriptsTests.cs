/*
 * Tests several parts of the SQL Server code: its catalogue of system queries, escaping of names
 * and values, scripting of row updates, reading the table from a query, running statements without
 * a connection, and displaying column types. CreateInternal builds non-public types from the SQL
 * Server assembly by their full name, here with a null connection, so the catalogue and the edit
 * helper run without a server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using SQLPro.MSSQLCore.Business;
using SQLPro.Tests.Core;
using Xunit;

namespace SQLPro.Tests.MSSQL
{
    public class MSSQLQueriesAndScriptsTests
    {
        private static readonly Assembly Part = typeof(MSSQLEscaper).Assembly;

        /// <summary>
        /// GetType with throwOnError true fails at once if the type name does not resolve. The
        /// argument array picks the matching constructor, here one taking a single null.
        /// </summary>
        private static T CreateInternal<T>(string typeName, params object[] arguments)
        {
            return (T)Activator.CreateInstance(Part.GetType(typeName, true), arguments);
        }

        /// <summary>
        /// Each title is one the code asks for. The second value lists the distinct {NAME} tokens
        /// in ordinal order, and an empty string means none, because Split with RemoveEmptyEntries
        /// then yields an empty array.
        /// </summary>
        [Theory]
        [InlineData("ColumnsForTable", "{SCHEMA_NAME},{TABLE_NAME}")]
        [InlineData("DatabaseTree_ListTables", "")]
        [InlineData("DatabaseTree_ServerVersion", "")]
        [InlineData("General_ListDatabases", "")]
        [InlineData("General_FindDefaultUserSchema", "")]
        [InlineData("ListPrimaryKeysAndName_ForTable", "{SCHEMA_NAME},{TABLE_NAME}")]
        [InlineData("List_EntriesForAutocomplete", "")]
        [InlineData("List_ForeignKeysForTable", "{SCHEMA_NAME},{TABLE_NAME}")]
        [InlineData("List_ParametersForStoredProcedure", "{PROCEDURE_NAME},{SCHEMA}")]
        [InlineData("List_PrimaryKeysForTable", "{SCHEMA_AND_TABLE_NAME}")]
        [InlineData("List_StoredProceduresInDatabase_NonSystem", "")]
        [InlineData("List_ViewsInDatabase_NonSystem", "")]
        [InlineData("StoredProcedure_ScriptCreateQuery", "{DATABASE},{PROCEDURE_NAME},{SCHEMA}")]
        public void EveryTitleTheCodeAsksForResolvesToSqlWithThePlaceholdersItFills(string title, string placeholders)
        {
            var queries = CreateInternal<HSSystemDatabaseQueryHelper>("SQLPro.MSSQLCore.Business.MSSQLSystemDatabaseQueries", new object[] { null });

            string sql = queries.QueryByTitle(title);

            Assert.StartsWith("SELECT", sql);
            // Distinct and ordinal sorting make the comparison ignore how often and where each
            // placeholder appears. For example, {SCHEMA_NAME} sorts before {TABLE_NAME}.
            Assert.Equal(placeholders.Split(',', StringSplitOptions.RemoveEmptyEntries),
                Regex.Matches(sql, @"\{[A-Z_]+\}").Select(m => m.Value).Distinct().OrderBy(p => p, StringComparer.Ordinal));
        }

        [Fact]
        public void ForeignKeyQueryNamesEveryColumnTheLoaderReadsByName()
        {
            var queries = CreateInternal<HSSystemDatabaseQueryHelper>("SQLPro.MSSQLCore.Business.MSSQLSystemDatabaseQueries", new object[] { null });

            string sql = queries.QueryByTitle("List_ForeignKeysForTable");

            foreach (string column in new[] { "keyName", "referencedTableSchema", "referencedTableName",
                "update_referential_action", "delete_referential_action", "localColumnName", "referencedColumnName" })
            {
                // The word boundaries stop a longer alias such as keyNameX from counting as
                // keyName.
                Assert.Matches(@"\bAS " + column + @"\b", sql);
            }
        }

        /// <summary>
        /// Each dot-separated part is bracketed when it contains a space or starts with a digit. A
        /// part already in brackets is left as it is, and the empty name stays empty.
        /// </summary>
        [Theory]
        [InlineData("Orders", "Orders")]
        [InlineData("Order Details", "[Order Details]")]
        [InlineData("dbo.Order Details", "dbo.[Order Details]")]
        [InlineData("[Order Details]", "[Order Details]")]
        [InlineData("2019_Sales", "[2019_Sales]")]
        [InlineData("", "")]
        public void NamesAreBracketedOnlyWhereSqlServerNeedsIt(string name, string escaped)
        {
            Assert.Equal(escaped, MSSQLEscaper.Instance.EscapeTableName(name));
        }

        /// <summary>
        /// Strings get their single quotes doubled and numbers pass through. Null becomes NULL, a
        /// non-string value is written as its text even when String is asked for, and a byte array
        /// becomes 0x followed by uppercase hex.
        /// </summary>
        [Theory]
        [InlineData("O'Brien", SQLEscaperObjectType.String, "'O''Brien'")]
        [InlineData("42", SQLEscaperObjectType.Number, "42")]
        [InlineData(null, SQLEscaperObjectType.String, "NULL")]
        [InlineData(7, SQLEscaperObjectType.String, "7")]
        [InlineData(new byte[] { 0x00, 0xFF, 0x10 }, SQLEscaperObjectType.String, "0x00FF10")]
        public void ValuesAreWrittenAsSqlServerLiterals(object value, SQLEscaperObjectType type, string escaped)
        {
            Assert.Equal(escaped, MSSQLEscaper.Instance.EscapeColumnValue(value, type));
        }

        [Fact]
        public void CellEditOnATableWithAPrimaryKeyUpdatesOneRowFoundByTheKey()
        {
            var helper = CreateInternal<HSEditRowHelper>("SQLPro.MSSQLCore.Business.MSSQLEditRowHelper", new object[] { null });
            helper.TablePath = new List<string> { "dbo", "Order Details" };
            helper.TableColumns = new List<HSEditRowColumn>
            {
                new HSEditRowColumn { ColumnName = "OrderID", ColumnType = "int", IsPrimaryKey = true, InitialColumnValue = "10248", ColumnCurrentValue = "10248" },
                new HSEditRowColumn { ColumnName = "Note", InitialColumnValue = "old", ColumnCurrentValue = "it's new", HasBeenModified = true },
            };

            // With a primary key, the WHERE clause uses only the key column, and the int key is
            // written without quotes. TOP(1) limits the update to one row, and the apostrophe in
            // the new value is doubled.
            Assert.Equal("UPDATE\r\n\tTOP(1)\r\n\tdbo.[Order Details]\r\nSET\r\n\tNote = 'it''s new'\r\nWHERE\r\n\tOrderID = 10248;",
                helper.GenerateUpdate());
        }

        [Fact]
        public void CellEditOnATableWithoutAPrimaryKeyMatchesTheRowOnEveryColumn()
        {
            var helper = CreateInternal<HSEditRowHelper>("SQLPro.MSSQLCore.Business.MSSQLEditRowHelper", new object[] { null });
            helper.TablePath = new List<string> { "Log" };
            helper.TableColumns = new List<HSEditRowColumn>
            {
                new HSEditRowColumn { ColumnName = "Message", InitialColumnValue = "a", ColumnCurrentValue = null, HasBeenModified = true },
                new HSEditRowColumn { ColumnName = "Level", InitialColumnValue = null },
            };

            // Without a key, the row is matched on every column's initial value, using IS NULL for
            // a null one, and a null new value is written as NULL.
            Assert.Equal("UPDATE\r\n\tTOP(1)\r\n\tLog\r\nSET\r\n\tMessage = NULL\r\nWHERE\r\n\tMessage = 'a' AND Level IS NULL;",
                helper.GenerateUpdate());
        }

        [Theory]
        [InlineData("SELECT TOP 1000 * FROM [dbo].[Orders];", "[dbo],[Orders]")]
        [InlineData("SELECT * FROM Orders o JOIN Customers c ON o.CustomerID = c.CustomerID", null)]
        [InlineData("SELECT 1", null)]
        public void ResultTableIsReadFromTheQuery(string query, string tablePath)
        {
            // Only a query over a single table gives a path, split into its parts with the
            // brackets kept as written. A join, or a query with no FROM, gives null.
            var path = new MSSQLResultSetQueryDetailsHelper().TablePathFromQuery(query, null);

            Assert.Equal(tablePath, path == null ? null : string.Join(",", path));
        }

        [Fact]
        public void AStatementRunWithoutAConnectionDropsItsDelimiterAndReportsTheMissingConnection()
        {
            // The client is never connected; TestConnection stands in for its details.
            var client = new MSSQLClient(null) { DatabaseConnectionDetails = new TestConnection() };
            // The trailing semicolon is expected to be removed from TargetQuery itself, even
            // though the run then fails.
            var statement = new HSQueryDetails { TargetQuery = "SELECT 1;" };
            var results = new HSDatabaseResultSetHelper();
            string error = null;

            client.ExecuteQueryDetails(new[] { statement }, ref results, null, ref error);

            Assert.Equal("SELECT 1", statement.TargetQuery);
            Assert.False(string.IsNullOrEmpty(error));
            // The error is also recorded as the only message of the single result set, with the
            // same text as the returned error.
            Assert.Equal(new[] { error }, Assert.Single(results.ResultSets).Messages);
        }

        /// <summary>
        /// nvarchar's byte length is halved (100 bytes becomes 50 characters) and -1 means max.
        /// Decimal shows its scale only when it is not zero, and int and xml get no size at all.
        /// </summary>
        [Theory]
        [InlineData("nvarchar", 100, 0, 0, "nvarchar(50)")]
        [InlineData("varchar", -1, 0, 0, "varchar(max)")]
        [InlineData("varbinary", 16, 0, 0, "varbinary(16)")]
        [InlineData("decimal", 9, 18, 2, "decimal(18,2)")]
        [InlineData("decimal", 9, 10, 0, "decimal(10)")]
        [InlineData("int", 4, 10, 0, "int")]
        [InlineData("xml", -1, 0, 0, "xml")]
        public void ColumnTypesAreScriptedWithTheirLengthOrPrecision(string type, int maxLength, int precision, int scale, string scripted)
        {
            Assert.Equal(scripted, MSSQLClient.DisplayForColumnType(type, (short)maxLength, (byte)precision, (byte)scale));
        }
    }
}
