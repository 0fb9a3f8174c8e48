/*
 * Chooses a grey foreground for data grid cells whose value is null. It expects the row in
 * values[0] and the cell in values[1]. Every other case, including the new-item placeholder row,
 * other kinds of row data, a missing column or an index past the row's values, returns UnsetValue.
 * That leaves the style's normal brush in effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Jalsanix.Core.Models;

namespace Jalsanix.Core.Converters
{
    public class ValueToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // We do not want to apply for new row
                if (((DataGridRow)values[0]).Item.Equals(CollectionView.NewItemPlaceholder))
                    return DependencyProperty.UnsetValue;

                DataGridCell dataGridCell = (DataGridCell)(values[1]);
                object rowData = dataGridCell.DataContext;
                if (!(rowData is HSDatabaseResultSetRow))
                    return DependencyProperty.UnsetValue;

                if (dataGridCell.Column == null)
                    return DependencyProperty.UnsetValue;

                HSDatabaseResultSetRow row = (HSDatabaseResultSetRow)rowData;

                // The cell's position as currently displayed selects the value from the row's
                // Values sequence.
                int columnIndex = dataGridCell.Column.DisplayIndex;

                // Values is copied into a new list on every call so that it can be counted and
                // indexed.
                List<object> rowValues = row.Values.ToList();

                if (columnIndex >= rowValues.Count)
                    return DependencyProperty.UnsetValue;

                object cellValue = rowValues[columnIndex];

                // Only null values are greyed; any non-null value falls through to UnsetValue
                // below.
                if (cellValue == null)
                    return Brushes.Gray;
            }
            catch (Exception)
            {
                // Any failure, such as values holding the wrong element types so that a cast
                // throws, returns UnsetValue instead of breaking the binding.
                return DependencyProperty.UnsetValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
