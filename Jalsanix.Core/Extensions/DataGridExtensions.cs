/*
 * Fetches DataGrid row and cell containers by index, working around UI virtualization. When a
 * container has not been generated, the grid is laid out and scrolled to the item and the lookup
 * is retried. GetCell by index resolves the row through GetRow, then finds the row's
 * DataGridCellsPresenter with VisualTreeHelpers.FindChild and asks its generator for the column's
 * cell.
 */
using System.Windows;
using System.Windows.Controls;
using Jalsanix.Core.UI;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridCellsPresenter = System.Windows.Controls.Primitives.DataGridCellsPresenter;
using DataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;
using DataGridRow = System.Windows.Controls.DataGridRow;

namespace Jalsanix.Core.Extensions
{
    public static class DataGridExtensions
    {
        public static DataGridRow GetRow(this DataGrid grid, int rowIndex)
        {
            // -1, the index a grid reports when nothing is selected, returns null; other
            // out-of-range indexes throw at grid.Items once the first lookup fails.
            if (-1 == rowIndex)
            {
                return null;
            }

            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            // Virtualized rows have no container until scrolled into view, so the result can still
            // be null after this retry.
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[rowIndex]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            }

            return row;
        }

        public static DataGridCell GetCell(this DataGrid grid, int rowIndex, int columnIndex)
        {
            var row = grid.GetRow(rowIndex);
            if (row == null)
            {
                return null;
            }

            return GetCell(grid, row, columnIndex);
        }

        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int columnIndex)
        {
            if (row != null)
            {
                var cellsPresenter = Jalsanix.Core.UI.VisualTreeHelpers.FindChild<DataGridCellsPresenter>(row, null);
                // The row's presenter may not exist until the row is shown; scrolling to the row's
                // item and column and laying the grid out build it before the second search.
                if (cellsPresenter == null)
                {
                    grid.ScrollIntoView(row.Item, grid.Columns[columnIndex]);
                    grid.UpdateLayout();
                    cellsPresenter = Jalsanix.Core.UI.VisualTreeHelpers.FindChild<DataGridCellsPresenter>(row, null);
                }
                return (DataGridCell) cellsPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }
            return null;
        }
    }
}
