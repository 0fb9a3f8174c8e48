/*
 * Produces a script that drops a view and then recreates it, joining the DROP VIEW text and the
 * view's stored definition with a line break.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.SnowflakeCore.QueryLoaders.View
{
    class SnowflakeScriptDropAndCreateViewQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> viewPath;

        internal SnowflakeScriptDropAndCreateViewQueryLoader(IEnumerable<string> viewPath)
        {
            this.viewPath = viewPath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = SnowflakeScriptDropViewQueryLoader.DropQueryForView(this.viewPath, dbc);
            string createQuery = SnowflakeScriptCreateViewQueryLoader.CreationQueryForView(this.viewPath, dbc);

            // If the definition cannot be loaded, the failure comment stands where the creation
            // text would be.
            return string.Format("{0}\r\n{1}", dropQuery, createQuery);
        }
    }
}
