/*
 * Sets up a PostgreSQL database of its own for the test class and removes it when the tests are
 * done. The constructor reads the server's connection string from the environment. It creates a
 * database with a random name through the maintenance database, then loads the schemas and rows
 * the tests assert against. CreateDBC points the application's connection details at that
 * database, and Dispose drops it. Run opens a new connection for each statement, and `server` must
 * be set before Run is first called, because Run copies its settings.
 */
using System;
using Npgsql;
using SQLPro.PostgresCore.Business;
using Xunit;

namespace SQLPro.Tests.Postgres
{
    /// <summary>
    /// A database of its own on the server named by SQLPRO_TEST_PG (tests/run-tests.sh starts one),
    /// with two schemas, tables, views, composite primary keys, a two-column foreign key and an
    /// inherited table. Dropped when the tests end.
    /// </summary>
    public sealed class PostgresServerFixture : IDisposable
    {
        /// <summary>
        /// Sent as one command text. The rows are what the tests count on: both items are in
        /// warehouse 1, and only the second order line (qty 20 &gt; 10) shows in "Big Orders". The
        /// key of visit is declared as (day, id), and its "Note" column is quoted so it keeps its
        /// capital letter.
        /// </summary>
        private const string SetupScript = @"
CREATE SCHEMA sales;
CREATE SCHEMA stock;
CREATE TABLE stock.item (warehouse int NOT NULL, code text NOT NULL, name varchar(40) NOT NULL, price numeric(8,2) DEFAULT 0, PRIMARY KEY (warehouse, code));
CREATE TABLE stock.special_item (extra int) INHERITS (stock.item);
CREATE TABLE sales.customer (id serial PRIMARY KEY, name text NOT NULL, note text);
CREATE TABLE sales.order_line (id bigserial PRIMARY KEY, customer_id int REFERENCES sales.customer (id) ON DELETE CASCADE,
    warehouse int, item_code text, qty int NOT NULL DEFAULT 1,
    CONSTRAINT order_line_item_fk FOREIGN KEY (warehouse, item_code) REFERENCES stock.item (warehouse, code) ON UPDATE CASCADE);
CREATE TABLE sales.visit (id serial, day date NOT NULL DEFAULT CURRENT_DATE, ""Note"" text, PRIMARY KEY (day, id));
CREATE VIEW sales.""Big Orders"" AS SELECT id, qty FROM sales.order_line WHERE qty > 10;
CREATE VIEW stock.item_names AS SELECT code, name FROM stock.item;
INSERT INTO stock.item VALUES (1, 'A', 'Apple', 1.5), (1, 'B', 'Bread', 2);
INSERT INTO sales.customer (name) VALUES ('Ann'), ('Bob');
INSERT INTO sales.order_line (customer_id, warehouse, item_code, qty) VALUES (1, 1, 'A', 3), (2, 1, 'B', 20);";

        private readonly NpgsqlConnectionStringBuilder server;

        /// <summary>
        /// The "N" format gives lowercase hex without dashes, so the name is like sqlpro_test_
        /// followed by 12 hex digits and can be put into SQL unquoted without case folding changing
        /// it.
        /// </summary>
        public string DatabaseName { get; } = "sqlpro_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public PostgresServerFixture()
        {
            string connectionString = Environment.GetEnvironmentVariable("SQLPRO_TEST_PG");
            // A failed assertion here makes the fixture's construction fail, so every test in the
            // class fails with this message.
            Assert.False(string.IsNullOrEmpty(connectionString), "SQLPRO_TEST_PG is not set: run tests/run-tests.sh.");

            server = new NpgsqlConnectionStringBuilder(connectionString);
            // CREATE DATABASE has to be run from another database, because the new one does not
            // exist yet.
            Run("postgres", "CREATE DATABASE " + DatabaseName);
            Run(DatabaseName, SetupScript);
        }

        /// <summary>
        /// Connection details as the connection window fills them, for the test database.
        /// </summary>
        public PostgresDatabaseConnectionDetails CreateDBC(string password = null)
        {
            return new PostgresDatabaseConnectionDetails()
            {
                Host = server.Host,
                Port = (uint)server.Port,
                Username = server.Username,
                Password = password ?? server.Password,
                Database = DatabaseName
            };
        }

        private void Run(string database, string sql)
        {
            // Pooling is turned off so each setup connection is really closed when disposed and
            // leaves no session open in the test database.
            var builder = new NpgsqlConnectionStringBuilder(server.ConnectionString) { Database = database, Pooling = false };
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            // FORCE ends the pooled clients' sessions; the pool itself is shared with other tests.
            Run("postgres", "DROP DATABASE " + DatabaseName + " WITH (FORCE)");
        }
    }
}
