/*
 * Records one edited grid cell by column and row, with its new and original values. The comparer
 * orders such records row by row, then by column within a row.
 */
using System;
using System.Collections.Generic;

namespace SQLPro.Core.Business.EditResults
{
    public class HSResultSetUpdateValueEntryComparer : IComparer<HSResultSetUpdateValueEntry>
    {
        /// <summary>
        /// Sorts ascending by Row, then by Column. For example, (row 2, column 5) comes before (row
        /// 3, column 0), and records with equal row and column compare as 0.
        /// </summary>
        public int Compare(HSResultSetUpdateValueEntry x, HSResultSetUpdateValueEntry y)
        {
            if (x.Row < y.Row)
                return -1;

            if (x.Row > y.Row)
                return 1;

            if (x.Column < y.Column)
                return -1;

            if (x.Column > y.Column)
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Will be used in our Editable ResultGrids.
    /// </summary>
    public class HSResultSetUpdateValueEntry
    {
        public UInt32 Column { get; set; }
        public UInt32 Row { get; set; }
        public object UpdatedValue { get; set; }
        public object OrigionalValue { get; set; }

        /// <summary>
        /// The arguments come column first, then row.
        /// </summary>
        public HSResultSetUpdateValueEntry(UInt32 column, UInt32 row, object updatedValue, object origionalValue)
        {
            this.Column = column;
            this.Row = row;
            this.OrigionalValue = origionalValue;
            this.UpdatedValue = updatedValue;
        }
    }
}
