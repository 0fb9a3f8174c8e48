/*
 * Holds the application-wide settings as one lazily created shared object that is read from a JSON
 * file at startup and written back on demand. Instance creates the object and calls Initialize,
 * which runs Load once and then listens for theme changes from ApplicationPrefereces. Load first
 * applies RestoreDefaults, then overlays each value found in the file through TryLoadPreference
 * and TryLoadKeyboardShortcut, so a missing key keeps its default. SaveAndUpdate serializes the
 * same keys, writes the file, raises OnPreferencesChanged, and then pushes a subset of values into
 * ApplicationPrefereces through UpdateApplicationPreferences, which notifies that object's own
 * listeners.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Jalsanix.Core;
using Jalsanix.Core.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace SQLPro.Core.Preferences
{
    /// <summary>
    /// Settings shared across all windows and sessions.
    /// </summary>
    public sealed class SQLProPreferences
    {
        #region Events

        /// <summary>
        /// Backing field for Instance; volatile so the unlocked null check in the getter reads the
        /// latest published reference rather than a cached one.
        /// </summary>
        private static volatile SQLProPreferences _sharedInstance = null;
        /// <summary>
        /// Only guards creation of the shared instance; loading and saving take no lock.
        /// </summary>
        private static object _sharedInstanceLock = new Object();

        /// <summary>
        /// Raised only by SaveAndUpdate, after the file write is attempted, with this object as
        /// sender; a plain Load does not raise it.
        /// </summary>
        public event PreferencesChangedEvent OnPreferencesChanged;

        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        private void RaisePreferencesChanged()
        {
            // Raise the event
            OnPreferencesChanged?.Invoke(this);
        }

        #endregion

        #region Singleton

        /// <summary>
        /// The first read constructs and initializes the object; every later read returns that same
        /// object.
        /// </summary>
        public static SQLProPreferences Instance
        {
            get
            {
                // Double-checked locking
                if (_sharedInstance == null)
                {
                    lock (_sharedInstanceLock)
                    {
                        // Second check inside the lock: when two threads both saw null above, only
                        // the first to enter creates the object and the other returns it.
                        if (_sharedInstance == null)
                        {
                            _sharedInstance = new SQLProPreferences();
                            // Runs while still holding the lock, so Load and the theme
                            // subscription happen under the same lock as creation.
                            _sharedInstance.Initialize();
                        }
                    }
                }

                return _sharedInstance;
            }
        }
        #endregion

        /// <summary>
        /// Set at the start of Initialize and never reset, so a second call, including a re-entrant
        /// one during Load, returns at once.
        /// </summary>
        private bool Initialized;

        /// <summary>
        /// Loads before subscribing, so a theme change event cannot save over the file before its
        /// values have been read.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
                return;

            Initialized = true;
            // Load may itself call SaveAndUpdate when populating values fails, so the file can be
            // rewritten during initialization.
            Load();

            // Each theme change in ApplicationPrefereces copies the theme here and rewrites the
            // whole preferences file.
            ApplicationPrefereces.Instance.OnApplicationThemeUpdated +=
                new ApplicationThemeUpdatedEvent(Instance_OnApplicationThemeUpdated);
        }

        /// <summary>
        /// Takes the theme from the sender and then saves, which also raises OnPreferencesChanged
        /// and runs UpdateApplicationPreferences.
        /// </summary>
        private void Instance_OnApplicationThemeUpdated(ApplicationPrefereces sender)
        {
            // Set property
            ApplicationTheme = sender.ApplicationTheme;

            // Save preferences
            SaveAndUpdate();
        }

        /// <summary>
        /// Shortcut Key To Execute the Query
        /// </summary>
        public static HSKeyboardShortcut DefaultQueryMenuKeyboardShortcut
        {
            // Ctrl+Shift+E; like the other default getters it builds a new shortcut object on
            // every read, so changing one caller's copy does not alter the default.
            get { return new HSKeyboardShortcut(Key.E, ModifierKeys.Control | ModifierKeys.Shift); }
        }

        /// <summary>
        /// Shortcut Key To Show/Hide Query History
        /// </summary>
        public static HSKeyboardShortcut DefaultQueryHistoryKeyboardShortcut
        {
            // Ctrl+Shift+H.
            get { return new HSKeyboardShortcut(Key.H, ModifierKeys.Control | ModifierKeys.Shift); }
        }

        /// <summary>
        /// Shortcut Key To Detect for comment & uncomment
        /// </summary>
        public static HSKeyboardShortcut DefaultCommentUncommentKeyboardShortcut
        {
            // No default exists for comment/uncomment; CommentUncommentKeyboardShortcut is also
            // neither loaded from nor saved to the file, so after RestoreDefaults it stays null.
            get { return null; }
        }

        /// <summary>
        /// Shortcut Key To Detect for Formatting a Query
        /// </summary>
        public static HSKeyboardShortcut DefaultFormatQueryKeyboardShortcut
        {
            // Ctrl+K.
            get { return new HSKeyboardShortcut(Key.K, ModifierKeys.Control); }
        }

        /// <summary>
        /// Shortcut Key To Detect for Show/Hide Query Results
        /// </summary>
        public static HSKeyboardShortcut DefaultHideShowQueryResultsShortcut
        {
            // Ctrl+R.
            get { return new HSKeyboardShortcut(Key.R, ModifierKeys.Control); }
        }

        /// <summary>
        /// Shortcut Key To Navigate to the Previous Tab
        /// </summary>
        public static HSKeyboardShortcut DefaultPreviousTabShortcut { get; set; }

        /// <summary>
        /// Shortcut Key To Navigate to the Next Tab
        /// </summary>
        public static HSKeyboardShortcut DefaultNextTabShortcut { get; set; }

        /// <summary>
        /// Resets only the editor, CSV, formatter, shortcut and font-size values; theme, theme
        /// name, timestamp style, tree and row-count flags, connection list mode and the remaining
        /// properties keep their current values, and nothing is saved or raised.
        /// </summary>
        public void RestoreDefaults()
        {
            ShowLineNumbers = true;
            QueryEditorLineWrap = true;
            EnableAutoComplete = true;

            QueryExecutionStyle = SQLProQueryCursorHighlightMode.SQLProQueryCursorHighlightModeDisabled;

            // A new CSV object on every call; Load depends on this being non-null because it
            // assigns into its fields instead of replacing it.
            CSVPreferences = new HSCSVPreferences { FieldSeparator = ",", FieldQualifier = "\"" };

            QueryFormatterKeywordsAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction;
            QueryFormatterFunctionsAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction;
            QueryFormatterTablesAndColumnsAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase;

            // The previous/next tab defaults are static settable properties, so
            // PreviousTabShortcut and NextTabShortcut receive whatever object is stored there,
            // shared by reference and null unless set elsewhere.
            QueryMenuKeyboardShortcut = DefaultQueryMenuKeyboardShortcut;
            QueryHistoryKeyboardShortcut = DefaultQueryHistoryKeyboardShortcut;
            CommentUncommentKeyboardShortcut = DefaultCommentUncommentKeyboardShortcut;
            FormatQueryKeyboardShortcut = DefaultFormatQueryKeyboardShortcut;
            HideShowQueryResultsShortcut = DefaultHideShowQueryResultsShortcut;
            PreviousTabShortcut = DefaultPreviousTabShortcut;
            NextTabShortcut = DefaultNextTabShortcut;

            // 14 is the same fallback that Load and UpdateApplicationPreferences use when the size
            // is zero.
            QueryEditorFontSize = 14;
        }

        /// <summary>
        /// Recomputed on every read, so each access may create the directory and retry the move;
        /// Load reads it up to twice and SaveAndUpdate once.
        /// </summary>
        private static string ApplicationPreferencesFile
        {
            get
            {
                // Live File Location
                var liveFileLocation = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    AppHelper.AppName);
                // Old location under the local application data folder and the application name.
                liveFileLocation = Path.Combine(liveFileLocation, "ApplicationPreferences.json");

                // New file location we will use
                var newFileLocationDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "SQLPro");

                // Create it if not exists
                if (!Directory.Exists(newFileLocationDirectory))
                    Directory.CreateDirectory(newFileLocationDirectory);

                // Location actually used, under the roaming application data folder.
                var newFileLocation = Path.Combine(newFileLocationDirectory, "ApplicationPreferences.json");

                // Moves only when the old file exists and the new one does not, so an existing new
                // file is never overwritten; a failed move is ignored and the new path is returned
                // anyway, leaving Load to keep defaults.
                try
                {
                    // Move it if necessary
                    if (File.Exists(liveFileLocation) && !File.Exists(newFileLocation))
                        File.Move(liveFileLocation, newFileLocation);
                }
                catch (Exception exception)
                {
                }

                // Directory creation above sits outside the try, so a failure there propagates to
                // whoever reads this property.
                return newFileLocation;
            }
        }

        /// <summary>
        /// Always starts from RestoreDefaults, so each early return below leaves those defaults in
        /// place.
        /// </summary>
        private void Load()
        {
            // Start with default application preferneces
            RestoreDefaults();

            // With no file, the defaults stay and ApplicationPrefereces is not updated on this
            // path.
            if (!File.Exists(ApplicationPreferencesFile))
                return;

            string preferencesText = string.Empty;
            try
            {
                preferencesText = HSFile.ReadAllTextRetryOnLocked(ApplicationPreferencesFile, 5);
            }
            catch (Exception exception)
            {
                // An unreadable file is only logged; defaults stay and nothing is written back.
                HSLogHelper.LogWarning("ApplicationPreferences failed to Load.", exception);
                return;
            }

            // Deserializing without a target type yields a JToken; anything that is not a JSON
            // object, such as a top-level array or a null result, is ignored below.
            Object objectData = null;
            try
            {
                // Now lets deserialize the data
                objectData = JsonConvert.DeserializeObject(preferencesText);
            }
            catch (Exception exception)
            {
                HSLogHelper.LogWarning("Unable to deserialize application preferences.", exception);
                return;
            }

            // We could not parse
            if (null == objectData || !(objectData is JObject))
                return;

            var jsonObject = objectData as JObject;
            try
            {
                // If this section is absent, each TryLoadPreference call fails on the null token
                // inside its own try, logs, and returns its default, so loading still completes.
                var applicationPreferences = jsonObject["ApplicationPreferences"];
                ShowLineNumbers = TryLoadPreference(applicationPreferences, "EnableLineNumbers", true);
                QueryEditorLineWrap = TryLoadPreference(applicationPreferences, "QueryEditorLineWrap", true);
                // The fallback is the enum's zero value.
                ApplicationTheme = TryLoadPreference(applicationPreferences, "ApplicationTheme", default(ApplicationTheme));
                // An empty fallback here is replaced with "Default" a few lines below.
                QueryEditorThemeName = TryLoadPreference(applicationPreferences, "QueryEditorThemeName", string.Empty);
                TimestampDisplayStyle = TryLoadPreference(applicationPreferences, "TimestampDisplayStyle",
                    Preferences.TimestampDisplayStyle.UnixEpochTime);
                QueryExecutionStyle = TryLoadPreference(applicationPreferences, "QueryExecutionStyle",
                    SQLProQueryCursorHighlightMode.SQLProQueryCursorHighlightModeDisabled);
                EnableTableRowCounts = TryLoadPreference(applicationPreferences, "EnableTableRowCounts", true);
                EnableColumnsInTrees = TryLoadPreference(applicationPreferences, "EnableColumnsInTrees", true);
                EnableAutoComplete = TryLoadPreference(applicationPreferences, "EnableAutoComplete", true);
                ConnectionListAsList = TryLoadPreference(applicationPreferences, "ConnectionListAsList", false);

                // Matches SaveAndUpdate, which writes "Default" for a null theme name.
                if (string.IsNullOrEmpty(QueryEditorThemeName))
                    QueryEditorThemeName = "Default";

                // The explicit type argument is needed because the literal 14 alone would make T
                // an int; a stored 0 is then turned back into 14.
                QueryEditorFontSize = TryLoadPreference<uint>(applicationPreferences, "QueryEditorFontSize", 14);
                if (QueryEditorFontSize == 0)
                    QueryEditorFontSize = 14;

                // load keyboard shortcuts
                QueryMenuKeyboardShortcut = TryLoadKeyboardShortcut(applicationPreferences,
                    "ExecuteQueryShortcut",
                    DefaultQueryMenuKeyboardShortcut);

                // Each shortcut falls back to its default when its key is absent, but an empty
                // object in the file yields null.
                QueryHistoryKeyboardShortcut = TryLoadKeyboardShortcut(
                    applicationPreferences,
                    "QueryHistoryKeyboardShortcut",
                    DefaultQueryHistoryKeyboardShortcut);

                FormatQueryKeyboardShortcut =
                    TryLoadKeyboardShortcut(applicationPreferences, "FormatQueryKeyboardShortcut",
                        DefaultFormatQueryKeyboardShortcut);

                // The JSON key differs from the property name and must match the name used by
                // SaveAndUpdate.
                HideShowQueryResultsShortcut = TryLoadKeyboardShortcut(applicationPreferences,
                    "HideShowResultsKeyboardShortcut",
                    DefaultHideShowQueryResultsShortcut);

                // CSV
                CSVPreferences.FieldSeparator = TryLoadPreference(applicationPreferences, "CopyAsCSVFieldSeparator", ",");
                // A JSON null here becomes a C# null string, which the checks below replace.
                CSVPreferences.FieldQualifier =
                    TryLoadPreference(applicationPreferences, "CopyAsCSVFieldQualifier", "\"");
                // An empty separator or qualifier would make First() throw in
                // UpdateApplicationPreferences, so both are forced back to a comma and a double
                // quote.
                if (string.IsNullOrEmpty(CSVPreferences.FieldSeparator))
                    CSVPreferences.FieldSeparator = ",";
                if (string.IsNullOrEmpty(CSVPreferences.FieldQualifier))
                    CSVPreferences.FieldQualifier = "\"";

                // Query formatting
                QueryFormatterKeywordsAction = TryLoadPreference(applicationPreferences,
                    "QueryFormatterKeywordsAction", SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction);

                // Missing or unconvertible formatter values fall back to the same actions
                // RestoreDefaults sets.
                QueryFormatterFunctionsAction = TryLoadPreference(
                    applicationPreferences,
                    "QueryFormatterFunctionsAction",
                    SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction);

                // Unlike the other two formatter actions, this one defaults to replacing names
                // from the database.
                QueryFormatterTablesAndColumnsAction = TryLoadPreference(applicationPreferences,
                    "QueryFormatterTablesAndColumnsAction",
                    SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase);

                // Pushes the loaded values into ApplicationPrefereces; the successful path neither
                // saves nor raises OnPreferencesChanged.
                UpdateApplicationPreferences();
            }
            catch (Exception exception)
            {
                // Values read before the failure are kept and the rest remain defaults;
                // SaveAndUpdate then rewrites the file with that mix.
                HSLogHelper.LogWarning("Unable to populate application preferences.", exception);
                SaveAndUpdate();
                return;
            }
        }

        /// <summary>
        /// A missing key returns the default silently; a present value that cannot convert to T is
        /// logged and also returns the default. A JSON null is not a missing key, so for a bool it
        /// fails conversion and falls back.
        /// </summary>
        private T TryLoadPreference<T>(JToken token, string key, T defaultValue)
        {
            try
            {
                if (null == token[key])
                    return defaultValue;

                return token[key].ToObject<T>();
            }
            catch (Exception exception)
            {
                HSLogHelper.LogWarning("Failed to load preference {0}. Restoring to default.", exception);
                return defaultValue;
            }
        }

        /// <summary>
        /// Three outcomes: absent key gives the default; an object lacking Key or Modifiers, such
        /// as the empty object WriteShortcut writes for a null shortcut, gives null, so a cleared
        /// shortcut stays cleared after reload; a parse failure gives the default.
        /// </summary>
        private HSKeyboardShortcut TryLoadKeyboardShortcut(JToken token, string key,
            HSKeyboardShortcut defaultShortcut)
        {
            try
            {
                var keyboardShortcut = token[key];
                if (null == keyboardShortcut)
                    return defaultShortcut;

                if (null == keyboardShortcut["Key"] || null == keyboardShortcut["Modifiers"])
                    return null;

                var keyString = keyboardShortcut["Key"].ToObject<string>();
                // WPF converters turn the stored text back into values, so
                // {"Key":"E","Modifiers":"Ctrl+Shift"} becomes E with Control and Shift.
                var shortcutKey = (Key) new KeyConverter().ConvertFromString(keyString);

                var modifierKeysString = keyboardShortcut["Modifiers"].ToObject<string>();
                var modifierKeys = (ModifierKeys) new ModifierKeysConverter().ConvertFromString(modifierKeysString);

                return new HSKeyboardShortcut(shortcutKey, modifierKeys);
            }
            catch (Exception exception)
            {
                HSLogHelper.LogWarning("Failed to load keboard shortcut {0}. Restoring to default", exception);
                return defaultShortcut;
            }
        }

        /// <summary>
        /// Builds the whole document in memory first, so the file is written in a single call with
        /// complete text. CommentUncomment and the tab shortcuts, DisableSyntaxHighlighter,
        /// DisableSampleConnections and MasterPassword are not written.
        /// </summary>
        public void SaveAndUpdate()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(stringBuilder))
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    // The outer object wraps everything in the "ApplicationPreferences" section
                    // that Load reads.
                    jsonWriter.Formatting = Formatting.Indented;
                    jsonWriter.WriteStartObject();

                    jsonWriter.WritePropertyName("ApplicationPreferences");
                    jsonWriter.WriteStartObject();

                    // The key "EnableLineNumbers" holds ShowLineNumbers, matching Load.
                    jsonWriter.WritePropertyName("EnableLineNumbers");
                    jsonWriter.WriteValue(ShowLineNumbers);

                    jsonWriter.WritePropertyName("QueryEditorLineWrap");
                    jsonWriter.WriteValue(QueryEditorLineWrap);

                    jsonWriter.WritePropertyName("ApplicationTheme");
                    jsonWriter.WriteValue(ApplicationTheme);

                    jsonWriter.WritePropertyName("QueryEditorFontSize");
                    jsonWriter.WriteValue(QueryEditorFontSize);

                    jsonWriter.WritePropertyName("QueryEditorThemeName");
                    // Writes "Default" in place of a null theme name.
                    jsonWriter.WriteValue(QueryEditorThemeName ?? "Default");

                    jsonWriter.WritePropertyName("TimestampDisplayStyle");
                    jsonWriter.WriteValue(TimestampDisplayStyle);

                    jsonWriter.WritePropertyName("QueryExecutionStyle");
                    jsonWriter.WriteValue(QueryExecutionStyle);

                    jsonWriter.WritePropertyName("EnableTableRowCounts");
                    jsonWriter.WriteValue(EnableTableRowCounts);

                    jsonWriter.WritePropertyName("EnableColumnsInTrees");
                    jsonWriter.WriteValue(EnableColumnsInTrees);

                    jsonWriter.WritePropertyName("EnableAutoComplete");
                    jsonWriter.WriteValue(EnableAutoComplete);

                    jsonWriter.WritePropertyName("ConnectionListAsList");
                    jsonWriter.WriteValue(ConnectionListAsList);

                    // Shortcut names here must match the keys Load passes to
                    // TryLoadKeyboardShortcut.
                    WriteShortcut(jsonWriter, QueryMenuKeyboardShortcut, "ExecuteQueryShortcut");
                    WriteShortcut(jsonWriter, QueryHistoryKeyboardShortcut, "QueryHistoryKeyboardShortcut");
                    WriteShortcut(jsonWriter, FormatQueryKeyboardShortcut, "FormatQueryKeyboardShortcut");
                    WriteShortcut(jsonWriter, HideShowQueryResultsShortcut, "HideShowResultsKeyboardShortcut");

                    // CSV
                    jsonWriter.WritePropertyName("CopyAsCSVFieldSeparator");
                    // CSVPreferences is assumed non-null, as RestoreDefaults guarantees during
                    // Load.
                    jsonWriter.WriteValue(CSVPreferences.FieldSeparator);

                    jsonWriter.WritePropertyName("CopyAsCSVFieldQualifier");
                    jsonWriter.WriteValue(CSVPreferences.FieldQualifier);

                    // Query formatting
                    jsonWriter.WritePropertyName("QueryFormatterKeywordsAction");
                    jsonWriter.WriteValue(QueryFormatterKeywordsAction);

                    jsonWriter.WritePropertyName("QueryFormatterFunctionsAction");
                    jsonWriter.WriteValue(QueryFormatterFunctionsAction);

                    jsonWriter.WritePropertyName("QueryFormatterTablesAndColumnsAction");
                    jsonWriter.WriteValue(QueryFormatterTablesAndColumnsAction);

                    jsonWriter.WriteEndObject();
                    // Closes the inner section and then the outer object; the writers are disposed
                    // before the builder is read below, so all written text is flushed into it.
                    jsonWriter.WriteEndObject();
                }
            }

            try
            {
                // A failed write is only logged; the event and the ApplicationPrefereces update
                // still run, so listeners see the new values even when the file still holds the
                // old ones.
                HSFile.WriteAllTextRetryOnLocked(ApplicationPreferencesFile, stringBuilder.ToString(), 5);
            }
            catch (Exception exception)
            {
                HSLogHelper.LogWarningFormat("Failed to save application preferences. Error: {0}.",
                    exception.Message);
            }

            // Let listeners know preferences changed
            RaisePreferencesChanged();

            // Runs after OnPreferencesChanged, so this object's listeners are notified before
            // ApplicationPrefereces listeners.
            UpdateApplicationPreferences();
        }

        /// <summary>
        /// A null shortcut is written as an empty object rather than omitted, which
        /// TryLoadKeyboardShortcut reads back as null instead of the default.
        /// </summary>
        private void WriteShortcut(JsonWriter jsonWriter, HSKeyboardShortcut keyboardShortcut, string shortcutName)
        {
            jsonWriter.WritePropertyName(shortcutName);
            jsonWriter.WriteStartObject();

            if (null == keyboardShortcut)
            {
                jsonWriter.WriteEndObject();
                return;
            }

            jsonWriter.WritePropertyName("Key");
            // The WPF converters produce text such as "E" and "Ctrl+Shift" that Load converts
            // back.
            var keyString = new KeyConverter().ConvertToString(keyboardShortcut.Key);
            jsonWriter.WriteValue(keyString);

            jsonWriter.WritePropertyName("Modifiers");
            var modifiers = new ModifierKeysConverter().ConvertToString(keyboardShortcut.Modifiers);
            jsonWriter.WriteValue(modifiers);

            jsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Copies only some values; the execution style, timestamp style, connection list mode,
        /// query menu and history shortcuts and formatter actions are not passed on.
        /// </summary>
        private void UpdateApplicationPreferences()
        {
            // Update the application preferences to reflect our preferences
            ApplicationPrefereces.Instance.EnableAutoComplete = EnableAutoComplete;
            ApplicationPrefereces.Instance.EnableColumnsInTrees = EnableColumnsInTrees;
            ApplicationPrefereces.Instance.EnableLineNumbers = ShowLineNumbers;
            ApplicationPrefereces.Instance.QueryEditorLineWrap = QueryEditorLineWrap;
            ApplicationPrefereces.Instance.EnableTableRowCounts = EnableTableRowCounts;
            ApplicationPrefereces.Instance.ApplicationTheme = ApplicationTheme;
            // Also catches a zero size assigned directly to the property since the last Load.
            if (QueryEditorFontSize == 0)
                QueryEditorFontSize = 14;
            ApplicationPrefereces.Instance.QueryEditorFontSize = QueryEditorFontSize;
            ApplicationPrefereces.Instance.QueryEditorThemeName = QueryEditorThemeName;
            // Shortcuts are passed through Copy, and null stays null.
            ApplicationPrefereces.Instance.FormatQueryKeyboardShortcut =
                null == FormatQueryKeyboardShortcut ? null : FormatQueryKeyboardShortcut.Copy;
            ApplicationPrefereces.Instance.HideShowQueryResultsShortcut =
                null == HideShowQueryResultsShortcut ? null : HideShowQueryResultsShortcut.Copy;
            // Only the first character is passed on, so "," becomes ',' and a longer separator
            // like ";;" becomes ';'; an empty string would make First() throw.
            ApplicationPrefereces.Instance.CSVSeparator = CSVPreferences.FieldSeparator.ToCharArray().First();
            ApplicationPrefereces.Instance.CSVQualifier = CSVPreferences.FieldQualifier.ToCharArray().First();

            // Let listeners know preferences changed
            ApplicationPrefereces.Instance.RaisePreferencesChanged();
        }

        #region Properties

        /// <summary>
        /// Theme Forced On Application
        /// </summary>
        public ApplicationTheme ApplicationTheme { get; set; }

        /// <summary>
        /// Query Editor Theme Name
        /// </summary>
        public string QueryEditorThemeName { get; set; }

        /// <summary>
        /// Should we display line numbers in the editor
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        /// <summary>
        /// Does the query editor wrap
        /// </summary>
        public bool QueryEditorLineWrap { get; set; }

        /// <summary>
        /// Auto complete enabled?
        /// </summary>
        public bool EnableAutoComplete { get; set; }

        /// <summary>
        /// Highlight style when query is executed
        /// </summary>
        public SQLProQueryCursorHighlightMode QueryExecutionStyle { get; set; }

        /// <summary>
        /// Disable syntax highlighting overall
        /// </summary>
        public bool DisableSyntaxHighlighter { get; set; }

        /// <summary>
        /// Disable sample connections
        /// </summary>
        public bool DisableSampleConnections { get; set; }

        /// <summary>
        /// CSV Preferences for Copy As CSV
        /// </summary>
        public HSCSVPreferences CSVPreferences { get; set; }

        /// <summary>
        /// Master password
        /// </summary>
        public string MasterPassword { get; set; }

        /// <summary>
        /// Query Formatting: Keywords
        /// </summary>
        public SQLProQueryFormatterAction QueryFormatterKeywordsAction { get; set; }

        /// <summary>
        /// Query Formatting: Functions
        /// </summary>
        public SQLProQueryFormatterAction QueryFormatterFunctionsAction { get; set; }

        /// <summary>
        /// Query Formatting: Tables and Columns
        /// </summary>
        public SQLProQueryFormatterAction QueryFormatterTablesAndColumnsAction { get; set; }

        /// <summary>
        /// Query Menu Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut QueryMenuKeyboardShortcut { get; set; }

        /// <summary>
        /// Query History Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut QueryHistoryKeyboardShortcut { get; set; }

        /// <summary>
        /// Comment / Uncomment Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut CommentUncommentKeyboardShortcut { get; set; }

        /// <summary>
        /// Format Query Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut FormatQueryKeyboardShortcut { get; set; }

        /// <summary>
        /// Hide / Show Results Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut HideShowQueryResultsShortcut { get; set; }

        /// <summary>
        /// Navigate to the Previous Tab Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut PreviousTabShortcut { get; set; }

        /// <summary>
        /// Navigate to the Next Tab Keyboard Shortcut
        /// </summary>
        public HSKeyboardShortcut NextTabShortcut { get; set; }

        /// <summary>
        /// Show connection list as list or tabs
        /// </summary>
        public bool ConnectionListAsList { get; set; }

        /// <summary>
        /// Query Editor Font Size
        /// </summary>
        public uint QueryEditorFontSize { get; set; }

        /// <summary>
        /// Date/Time Column Display Style
        /// </summary>
        public TimestampDisplayStyle TimestampDisplayStyle { get; set; }

        /// <summary>
        /// Enable or Disable Database Table Row Counts
        /// </summary>
        public bool EnableTableRowCounts { get; set; }

        /// <summary>
        /// Enable or Disable Database Table Columns in Trees
        /// </summary>
        public bool EnableColumnsInTrees { get; set; }

        #endregion
    }
}
