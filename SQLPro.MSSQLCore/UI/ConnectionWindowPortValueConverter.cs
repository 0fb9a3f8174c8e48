/*
 * Converts a port between the unsigned integer held by the connection details and the text in the
 * port box. EmptyStringValue, 0 by default, is shown as an empty box, and any text that does not
 * parse as a uint is turned back into that value. A cleared box therefore stores 0, and a stored 0
 * shows as blank.
 */
using System;
using System.Windows.Data;

namespace SQLPro.MSSQLCore.UI
{
    public class ConnectionWindowPortValueConverter : IValueConverter
    {
        public ConnectionWindowPortValueConverter()
        {
            this.EmptyStringValue = 0;
        }

        public uint EmptyStringValue { get; set; }

        /// <summary>
        /// Null stays null and strings pass through unchanged. A value whose text equals
        /// EmptyStringValue's text becomes an empty string, so port 0 shows blank. Any other value
        /// is shown as its ToString(), so 1433 becomes "1433".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is String)
            {
                return value;
            }
            else if (value.ToString().Equals(this.EmptyStringValue.ToString()))
            {
                return String.Empty;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// "1433" parses and returns 1433, while "" or "abc" fail uint.TryParse and return
        /// EmptyStringValue (0). Non-string values are returned unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is String)
            {
                String portString = (String)value;
                uint port = 0;
                if (uint.TryParse(portString, out port))
                {
                    return port;
                }
                else
                {
                    return this.EmptyStringValue;
                }
            }
            else
            {
                return value;
            }
        }
    }
}
