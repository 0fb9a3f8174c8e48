/*
 * Loads, off the UI thread, the primary and foreign keys of the table a result set was read from,
 * through the engine's ISQLProResultSetQueryDetailsHelper, and tells the results grids. The events
 * are raised on the thread that began the load and carry the ids of the run and the result set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalsanix.Core;

namespace SQLPro.Core.Business
{
    public static class SQLProResultSetQueryDetailsHelper
    {
        public static event PrimaryKeysLoadedHandler OnPrimaryKeysLoaded;
        public static event ForeignKeysLoadedHandler OnForeignkeysLoaded;

        /// <summary>
        /// Does nothing when the engine has no helper or the query is not read from one table.
        /// The primary keys are told only when the table has some; likewise the foreign keys.
        /// </summary>
        public static void BeginLoadingQueryDetails(HSDatabaseResultSetHelper resultSetHelper, HSDatabaseResultSet resultSet, SQLProDBC dbc)
        {
            ISQLProResultSetQueryDetailsHelper queryDetailsHelper = dbc.ResultSetQueryDetailsHelper;
            if (null == queryDetailsHelper)
                return;

            SynchronizationContext callerContext = SynchronizationContext.Current;
            Action<Action> raise = (raiseBlock) =>
            {
                if (null == callerContext)
                    raiseBlock();
                else
                    callerContext.Post(state => raiseBlock(), null);
            };

            Task.Factory.StartNew(() =>
            {
                try
                {
                    IList<string> tablePath = queryDetailsHelper.TablePathFromQuery(resultSet.ExecutedQuery, dbc);
                    if (null == tablePath || 0 == tablePath.Count)
                        return;

                    IList<string> primaryKeys = queryDetailsHelper.LoadPrimaryKeys(tablePath, dbc);
                    if (null != primaryKeys && 0 != primaryKeys.Count)
                        raise(() => OnPrimaryKeysLoaded?.Invoke(tablePath, primaryKeys, resultSetHelper.Id, resultSet.Id, dbc));

                    IList<SQLProResultsForeignKeyModel> foreignKeys = queryDetailsHelper.LoadForeignKeys(tablePath, dbc);
                    if (null != foreignKeys && 0 != foreignKeys.Count)
                        raise(() => OnForeignkeysLoaded?.Invoke(foreignKeys, resultSetHelper.Id, resultSet.Id, dbc));
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("Failed to load the keys of a result's table.", e);
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
