/*
 * The result set a client returns when a query failed: no columns and no rows.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public sealed class SQLProEmptyResultSet : DatabaseResultSet
    {
        /// <summary>
        /// Returns false on the first call, so a caller's read loop ends at once, and error is left
        /// as passed in.
        /// </summary>
        public override bool Next(ref string error)
        {
            return false;
        }

        /// <summary>
        /// Each read builds a new empty list, so a caller that adds to it changes nothing here.
        /// </summary>
        public override IEnumerable<string> ColumnNames => new List<string>();
        public override IEnumerable<string> ColumnTypes => new List<string>();
        public override int numberOfAffectedRows => 0;
        public override uint ColumnCount => 0;

        /// <summary>
        /// With no rows or columns, every accessor returns its type's default for any name or
        /// index: null for text and objects, false for flags, 0 for numbers.
        /// </summary>
        public override string StringForColumn(string columnName) => null;
        public override string StringForColumnIndex(uint columnIndex) => null;
        public override bool BoolForColumn(string columnName) => false;
        public override bool BoolForColumnIndex(uint columnIndex) => false;
        public override decimal NumberForColumn(string columnName) => 0;
        public override decimal NumberForColumnIndex(uint columnIndex) => 0;
        public override object ObjectForColumn(string columnName) => null;
        public override object ObjectForColumnIndex(uint columnIndex) => null;

        /// <summary>
        /// Holds nothing to release, so disposing does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
