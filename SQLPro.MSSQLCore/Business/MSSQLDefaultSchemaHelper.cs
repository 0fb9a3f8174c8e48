/*
 * Runs the General_FindDefaultUserSchema query through the given client and returns the first
 * column of the last row read. It returns dbo when no row is read, and errors are not passed back
 * to the caller. One shared instance is created lazily on first access.
 */
using System;
using System.Collections.Concurrent;
using SQLPro.Core.Business;

namespace SQLPro.MSSQLCore.Business
{
    // Helper designed to lookup and cache the Schema against a server.
    public sealed class MSSQLDefaultSchemaHelper
    {
        // Lazy
        private static readonly Lazy<MSSQLDefaultSchemaHelper> lazy =
            new Lazy<MSSQLDefaultSchemaHelper>(() => new MSSQLDefaultSchemaHelper());

        public static MSSQLDefaultSchemaHelper Instance { get { return lazy.Value; } }

        private MSSQLDefaultSchemaHelper()
        {
        }

        public string SchemaForClient(SQLProDatabaseClient client)
        {
            string defaultSchema = "dbo";

            string query = client.DatabaseConnectionDetails.QueryLoader.QueryByTitle(
				"General_FindDefaultUserSchema");

            string error = string.Empty;

            var resultSet = client.ExecuteQuery(query, ref error);

            while (resultSet.Next(ref error))
            {
                // Each row overwrites the previous value, so the last row wins.
                defaultSchema = resultSet.StringForColumnIndex(0);
            }

            return defaultSchema;
        }
    }
}
