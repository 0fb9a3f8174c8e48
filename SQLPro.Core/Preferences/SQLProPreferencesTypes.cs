/*
 * Declares a change-notification delegate that passes the preferences object, plus three option
 * enums; there is no logic, and each enum's member order sets its underlying values, starting at
 * zero.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace SQLPro.Core.Preferences
{
    public delegate void PreferencesChangedEvent(SQLProPreferences sender);

    public enum SQLProQueryFormatterAction
    {
		SQLProQueryFormatterActionNoAction,
		SQLProQueryFormatterActionUppercase,
		SQLProQueryFormatterActionLowercase,
		SQLProQueryFormatterActionReplaceFromDatabase
    }

    public enum TimestampDisplayStyle
    {
        Unformatted,
        CoreDateTime,
        UnixEpochTime
    }

	public enum SQLProQueryCursorHighlightMode
	{
        SQLProQueryCursorHighlightModeDisabled,
		SQLProQueryCursorHighlightModeEnabledAsDefault,
		SQLProQueryCursorHighlightModeEnabledButNotDefault
	}
}
