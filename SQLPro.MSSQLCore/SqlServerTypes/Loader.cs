namespace SqlServerTypes
{
    /// <summary>
    /// Loader for the native libraries of the SQL Server spatial types. System.Data.SqlClient reads
    /// those types as raw bytes (see MSSQLClientResultSet.ObjectForColumnIndex), so there is no
    /// native library to load.
    /// </summary>
    internal static class Utilities
    {
        public static void LoadNativeAssemblies(string rootApplicationPath)
        {
        }
    }
}
