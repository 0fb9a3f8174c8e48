/*
 * Holds the result sets of one run while a client executes its statements, with the running
 * totals of rows read and messages given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SQLPro.Core.Business
{
    public class HSDatabaseResultSetHelper
    {
        private long totalResultCount;
        private long totalMessagesCount;

        /// <summary>
        /// Identifies the run in the primary and foreign key notifications.
        /// </summary>
        public string Id { get; private set; }

        public IList<HSDatabaseResultSet> ResultSets { get; private set; }

        public uint TotalResultCount => (uint)Interlocked.Read(ref totalResultCount);
        public uint TotalMessagesCount => (uint)Interlocked.Read(ref totalMessagesCount);

        /// <summary>
        /// Bound by the results grid's rows: when DoesRowCalculateBackground is set, rows take
        /// ResultSetRowBackgroundColor (a brush, or a colour text) as their background.
        /// </summary>
        public bool DoesRowCalculateBackground { get; set; }
        public object ResultSetRowBackgroundColor { get; set; }

        public HSDatabaseResultSetHelper()
        {
            this.Id = Guid.NewGuid().ToString();
            this.ResultSets = new List<HSDatabaseResultSet>();
        }

        /// <summary>
        /// Takes the result sets of the run so far; the list is copied, as the client goes on
        /// adding to its own.
        /// </summary>
        public void SetResultSets(IEnumerable<HSDatabaseResultSet> resultSets)
        {
            this.ResultSets = resultSets.ToList();
        }

        public void IncrementTotalResultCountBy(uint count)
        {
            Interlocked.Add(ref totalResultCount, count);
        }

        public void IncrementTotalMessagesCountBy(uint count)
        {
            Interlocked.Add(ref totalMessagesCount, count);
        }
    }
}
