/*
 * Pairs a query string with a DateTime, both set by the constructor and publicly settable
 * afterward.
 */
using System;

namespace SQLPro.Core.History
{
    public class SQLProQueryHistoryEntry
    {
        public string Query { get; set; }
        public DateTime When { get; set; }

        /// <summary>
        /// Stores both arguments without checks, so a null query is kept.
        /// </summary>
        public SQLProQueryHistoryEntry(string query, DateTime dateTime)
        {
            this.Query = query;
            this.When = dateTime;
        }

    }
}
