/*
 * A WPF value converter that binds a database tree entry to its image path. Any other value,
 * including null, converts to null, so non-entry items show no image.
 */
using System;
using System.Windows.Data;

namespace Jalsanix.Core.UI
{
    public class DatabaseTreeImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is SQLProDatabaseTreeBaseEntry)
            {
                return (value as SQLProDatabaseTreeBaseEntry).Image;
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {            
            // Converting back has no meaning for an image path, so an empty string comes back
            // whatever the input.
            return "";
        }
    }
}
