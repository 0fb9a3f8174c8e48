/*
 * Supplies the secondary "details" text for tree rows. An ISQLProDatabaseTreeEntryDetails gives
 * its Details, or an empty string if Details is null. A string passes through unchanged, and a
 * column entry gives its ColumnType. Anything else, null included, gives an empty string. The
 * checks run in that order, so the interface wins over the other two.
 */
using System;
using System.Windows.Data;

namespace Jalsanix.Core.UI
{
    public class SQLProDatabaseTreeDetailsConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ISQLProDatabaseTreeEntryDetails)
            {
                return (value as ISQLProDatabaseTreeEntryDetails).Details ?? string.Empty;
            }
            else if (value is string)
            {
                return value as string;
            }
            else if (value is SQLProTableTreeColumnEntry)
            {
                // ColumnType is returned as it stands, so a column created with a null type yields
                // null here.
                return ((SQLProTableTreeColumnEntry)value).ColumnType;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Converting back is not used. An empty string is returned for any input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
        #endregion IValueConverter
    }
}
