/*
 * A query loader whose text comes from a block; an error the block sets makes the load fail with
 * that error.
 */
using System;
using SQLPro.Core.Business;

namespace SQLPro.Core.QueryLoader
{
    public sealed class SQLProQueryLoader : HSQueryLoader
    {
        private SQLProLoadQueryBlock loadQueryBlock;

        private SQLProQueryLoader(SQLProLoadQueryBlock loadQueryBlock)
        {
            this.loadQueryBlock = loadQueryBlock;
        }

        public static SQLProQueryLoader QueryLoaderWithBlock(SQLProLoadQueryBlock loadQueryBlock)
        {
            return new SQLProQueryLoader(loadQueryBlock);
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string error = null;
            string query = this.loadQueryBlock(ref error);

            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);

            return query;
        }
    }
}
