/*
 * Holds one row of a result set as a growable list of values, plus a row index and a flag marking
 * the row as new.
 */
namespace Jalsanix.Core.Models
{
	using System.Collections.Generic;

	public class HSDatabaseResultSetRow
	{
		public IList<object> Values { get; private set; }

		public uint ResultSetRowIndex { get; set; }

		public bool IsNewRow { get; set; }

		public HSDatabaseResultSetRow()
		{
            this.Values = new List<object>();
		}

        public HSDatabaseResultSetRow(uint resultSetRowIndex)
        {
            this.ResultSetRowIndex = resultSetRowIndex;
            this.Values = new List<object>();
        }

		public HSDatabaseResultSetRow(IList<object> entries)
		{
			// The caller's list is stored as is, so later Add calls change that same list. Passing
			// an array makes Add throw, because arrays are fixed-size.
			this.Values = entries;
		}

		public void Add(object objectToAdd)
		{
			this.Values.Add(objectToAdd);
		}
	}
}
