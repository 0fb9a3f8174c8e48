/*
 * Produces a DROP VIEW statement built from the escaped view path alone, with no database query.
 * The static method also serves the drop-and-create loader.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.QueryLoaders.View
{
    class SnowflakeScriptDropViewQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> viewPath;

        internal static string DropQueryForView(IEnumerable<string> viewPath, SQLProDBC dbc)
        {
            // The view path goes through the same path escaping that the table loaders use.
            return string.Format("DROP VIEW {0};", SnowflakeEscaper.Instance.EscapeTablePath(viewPath));
        }

        internal SnowflakeScriptDropViewQueryLoader(IEnumerable<string> viewPath)
        {
            this.viewPath = viewPath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptDropViewQueryLoader.DropQueryForView(this.viewPath, dbc);
        }
    }
}
