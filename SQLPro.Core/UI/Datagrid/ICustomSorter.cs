/*
 * A non-generic comparer that also exposes a settable ascending or descending sort direction.
 */
using System.ComponentModel;
using System.Collections;

namespace SQLPro.Core.UI.Datagrid
{
	public interface ICustomSorter : IComparer
	{
		ListSortDirection SortDirection { get; set; }
	}
}
