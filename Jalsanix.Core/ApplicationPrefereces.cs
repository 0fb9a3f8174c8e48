/*
 * Holds the application's editor and display preferences in one lazily created shared instance. It
 * turns the chosen ApplicationTheme into both a query editor theme and a swapped WPF resource
 * dictionary. UpdateApplicationTheme drives the sequence: it stores the theme, reloads the
 * resource dictionary through UpdateApplicationThemeDisplay, then raises
 * OnApplicationThemeUpdated. Preference changes in general are announced only when a caller
 * invokes RaisePreferencesChanged; the property setters raise nothing themselves.
 */
using Jalsanix.Core.License;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Jalsanix.Core
{
    public sealed class ApplicationPrefereces
    {
        public event ApplicationPreferecesChangedEvent OnPreferencesChanged;

        /// <summary>
        /// Passes this instance to every subscriber; the null check skips the call when nobody has
        /// subscribed.
        /// </summary>
        public void RaisePreferencesChanged()
        {
            if (null != OnPreferencesChanged)
            {
                OnPreferencesChanged(this);
            }
        }

        public event ApplicationThemeUpdatedEvent OnApplicationThemeUpdated;

        public void RaiseApplicationThemeUpdated()
        {
            if (null != OnApplicationThemeUpdated)
            {
                OnApplicationThemeUpdated(this);
            }
        }

        /// <summary>
        /// Volatile so a thread reading outside the lock sees a fully constructed instance rather
        /// than a partially published reference.
        /// </summary>
        private static volatile ApplicationPrefereces _sharedInstance = null;
        private static object _sharedInstanceLock = new object();

        public static ApplicationPrefereces Instance
        {
            get
            {
                if (_sharedInstance == null)
                {
                    lock (_sharedInstanceLock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited; without it two instances could be built.
                        if (_sharedInstance == null)
                        {
                            // So Trial Expiry works when in DB, etc
                            var forceTrial = HSLicense.Instance.DaysLeft;
                            _sharedInstance = new ApplicationPrefereces();
                        }
                    }
                }
                return _sharedInstance;
            }
        }

        public bool EnableLineNumbers { get; set; }
        public bool QueryEditorLineWrap { get; set; }

        private string queryEditorThemeName;
        /// <summary>
        /// Both getter and setter derive the name from ApplicationTheme: Light maps to Default and
        /// every other theme to Dark. The setter then makes the matching entry of Theme.AllThemes
        /// current, and leaves Theme.CurrentTheme as it was when no such entry exists or the entry
        /// is null.
        /// </summary>
        public string QueryEditorThemeName
        {
            get
            {
                string themeName = "";

                switch (ApplicationTheme)
                {
                    case ApplicationTheme.Light:
                        themeName = "Default";
                        break;
                    default:
                        themeName = "Dark";
                        break;
                }

                return themeName;
            }
            set
            {
                switch (ApplicationTheme)
                {
                    case ApplicationTheme.Light:
                        queryEditorThemeName = "Default";
                        break;
                    default:
                        queryEditorThemeName = "Dark";
                        break;
                }

                if (Theme.AllThemes.ContainsKey(queryEditorThemeName))
                {
                    var theme = Theme.AllThemes[queryEditorThemeName];

                    if (null != theme)
                    {
                        Theme.CurrentTheme = theme;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the application theme
        /// </summary>
        public void UpdateApplicationTheme(ApplicationTheme applicationTheme) {
            // The property is set first because UpdateApplicationThemeDisplay reads it to pick the
            // resource file. The event is raised last so handlers run after the resources have
            // been reloaded.
            this.ApplicationTheme = applicationTheme;
            Instance.UpdateApplicationThemeDisplay();
            this.RaiseApplicationThemeUpdated();
        }

        public ApplicationTheme ApplicationTheme { get; set; }

        public uint QueryEditorFontSize
        {
            get
            {
                // Zero acts as not set: a stored 0 reads back as 14, and assigning 0 restores that
                // default.
                if (0 == this._queryEditorFontSize)
                    return 14; // Default.
                else
                    return _queryEditorFontSize;
            }
            set
            {
                _queryEditorFontSize = value;
            }
        }

        private uint _queryEditorFontSize;

        public bool EnableTableRowCounts { get; set; }
        public bool EnableColumnsInTrees { get; set; }
        public bool EnableAutoComplete { get; set; }
        public HSKeyboardShortcut FormatQueryKeyboardShortcut { get; set; }
        public HSKeyboardShortcut HideShowQueryResultsShortcut { get; set; }

        public char CSVSeparator { get; set; }
        public char CSVQualifier { get; set; }

        public void UpdateApplicationThemeDisplay()
        {
            // Starts as Light so any enum value other than Light and Dark still loads the light
            // resource file; Dark yields HSWPFThemeDark.xaml.
            var appThemeName = "Light";

            switch (ApplicationTheme)
            {
                case ApplicationTheme.Light:
                    appThemeName = "Light";
                    break;
                case ApplicationTheme.Dark:
                    appThemeName = "Dark";
                    break;
            }

            var file = "HSWPFTheme" + appThemeName + ".xaml";

            var uri = Jalsanix.Core.Helpers.ResourceHelper.UriForResourceNamed(file);

            // Replaces the source of the first merged dictionary, so the application's resources
            // must already contain a merged dictionary at index 0.
            Application.Current.Resources.MergedDictionaries[0].Source = uri;
        }
    }
}
