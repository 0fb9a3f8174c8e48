/*
 * Turns a tree item into a left margin of Length times the value of GetDepth, which indents nested
 * items. With Length 19 and a depth of 2, the left margin is 38. Anything that is not a
 * TreeViewItem gets a zero margin.
 */
using Jalsanix.Core.Extensions;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalsanix.Core.Converters
{
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TreeViewItem item))
                return new Thickness(0);

            return new Thickness(Length * item.GetDepth(), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only.
            throw new NotSupportedException();
        }
    }
}
