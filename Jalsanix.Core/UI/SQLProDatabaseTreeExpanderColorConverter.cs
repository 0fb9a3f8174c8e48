/*
 * Picks the expander's colour from the entry's selection state: white ("#ffffff") when selected
 * and black ("#000000") otherwise. Non-entry values give an empty string. The colour is returned
 * as a hex string, and ConvertBack always returns an empty string.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Jalsanix.Core.UI
{
    public class SQLProDatabaseTreeExpanderColorConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SQLProDatabaseTreeBaseEntry)
            {
                // IsSelected is read only when a conversion runs, so the colour changes only when
                // the binding converts again.
                return (value as SQLProDatabaseTreeBaseEntry).IsSelected ? "#ffffff" : "#000000";
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            return "";
        }
    }
}
