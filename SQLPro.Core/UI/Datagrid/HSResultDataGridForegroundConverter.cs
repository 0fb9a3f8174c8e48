/*
 * Text colour of a results cell, bound with the cell itself as source: the highlight text colour
 * while the cell is selected, the theme's primary text colour otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SQLPro.Core.UI.Datagrid
{
    public class HSResultDataGridForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cell = value as DataGridCell;

            if (null != cell && cell.IsSelected)
            {
                return SystemColors.HighlightTextBrush;
            }

            return Application.Current.TryFindResource("PrimaryTextBrush") ?? SystemColors.ControlTextBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
