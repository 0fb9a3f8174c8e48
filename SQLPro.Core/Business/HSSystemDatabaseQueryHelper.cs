/*
 * Base of each engine's catalogue queries: QueryByTitle gives the SQL stored under a title in the
 * engine's backing-queries file.
 */
namespace SQLPro.Core.Business
{
    public abstract class HSSystemDatabaseQueryHelper
    {
        protected SQLProDBC dbc;

        public HSSystemDatabaseQueryHelper(SQLProDBC dbc)
        {
            this.dbc = dbc;
        }

        public abstract string QueryByTitle(string queryTitle);
    }
}
