/*
 * A query loader that returns the text given at construction for every connection, ignoring the
 * dbc argument.
 */
using SQLPro.Core.QueryLoader;

namespace SQLPro.Core.Business.QueryLoader
{
    public sealed class SQLProStaticQueryLoader : HSQueryLoader
    {
        string staticQuery = string.Empty;

        public SQLProStaticQueryLoader(string staticQuery)
        {
            this.staticQuery = staticQuery;
        }

        protected sealed override string PerformLoadQuery(SQLProDBC dbc)
        {
            return this.staticQuery;
        }
    }
}
