/*
 * One result of a query as a client's reader hands it over: Next moves to the next row and the
 * ...ForColumn methods read the current row, by column name or by index. Each engine's client
 * derives its own from this and disposes of the reader with the result set.
 */
using System;
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public abstract class DatabaseResultSet : IDisposable
    {
        /// <summary>
        /// Moves to the next row. False at the end, or when reading failed; error then holds the
        /// reason.
        /// </summary>
        public abstract bool Next(ref string error);

        public abstract IEnumerable<string> ColumnNames { get; }
        public abstract IEnumerable<string> ColumnTypes { get; }

        /// <summary>
        /// The rows the statement changed, inserted or deleted, as the reader reports them.
        /// </summary>
        public abstract int numberOfAffectedRows { get; }

        public abstract uint ColumnCount { get; }

        public abstract string StringForColumn(string columnName);
        public abstract string StringForColumnIndex(uint columnIndex);
        public abstract bool BoolForColumn(string columnName);
        public abstract bool BoolForColumnIndex(uint columnIndex);
        public abstract decimal NumberForColumn(string columnName);
        public abstract decimal NumberForColumnIndex(uint columnIndex);
        public abstract object ObjectForColumn(string columnName);
        public abstract object ObjectForColumnIndex(uint columnIndex);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
