/*
 * Holds the field separator and field qualifier strings used as CSV settings.
 */
namespace SQLPro.Core.Preferences
{
    public class HSCSVPreferences
    {
        public string FieldSeparator { set; get; }
        public string FieldQualifier { set; get; }
    }
}
