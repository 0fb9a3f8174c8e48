/*
 * What one statement of a run gave back, as the results grid shows it: the statement and where it
 * stands in the editor, its columns and rows, its messages and the rows it affected. A client fills
 * it while it reads, so rows come in batches through AddRows.
 */
using System;
using System.Collections.Generic;
using Jalsanix.Core.MacOSCompatibility;
using Jalsanix.Core.Models;

namespace SQLPro.Core.Business
{
    public class HSDatabaseResultSet
    {
        /// <summary>
        /// Identifies this result set in the primary and foreign key notifications.
        /// </summary>
        public string Id { get; private set; }

        public string ExecutedQuery { get; set; }

        /// <summary>
        /// The editor line the statement starts on (0 for the first line).
        /// </summary>
        public uint CalculatedLineNumber { get; set; }

        /// <summary>
        /// Where the statement stands in the editor's text.
        /// </summary>
        public NSRange QueryTextRange { get; set; }

        public List<string> Messages { get; set; }
        public List<HSDatabaseResultSetRow> Rows { get; set; }
        public List<string> ColumnNames { get; set; }
        public List<object> ColumnTypes { get; set; }

        public int NumberOfRowsAffected { get; set; }

        /// <summary>
        /// Set once the client has read every row.
        /// </summary>
        public bool Finished { get; set; }

        public HSDatabaseResultSet()
        {
            this.Id = Guid.NewGuid().ToString();
            this.Rows = new List<HSDatabaseResultSetRow>();
        }

        /// <summary>
        /// Appends the rows, numbering each with its index in Rows. The list given may be cleared
        /// by the caller afterwards.
        /// </summary>
        public void AddRows(IEnumerable<HSDatabaseResultSetRow> rows)
        {
            lock (this)
            {
                foreach (HSDatabaseResultSetRow row in rows)
                {
                    row.ResultSetRowIndex = (uint)this.Rows.Count;
                    this.Rows.Add(row);
                }
            }
        }

        public void SetCellValue(int row, int column, object value)
        {
            lock (this)
            {
                this.Rows[row].Values[column] = value;
            }
        }
    }
}
