/*
 * Keeps the preferences dialog and the shared SQLProPreferences.Instance in step. InitializeUI
 * copies every stored value into checkboxes, hotkey editors and combo boxes, and Apply reads them
 * back, writes them to the singleton and calls SaveAndUpdate. Combo boxes are mapped through their
 * visible item text, so the strings in the XAML, in the properties below and in
 * SQLProQueryFormatterActionHelper must stay identical. Both Apply buttons push a theme update
 * afterwards only when the theme selection changed after the first InitializeUI finished. Defaults
 * resets the singleton and reruns InitializeUI.
 */
using Jalsanix.Core;
using Jalsanix.Core.Helpers;
using Jalsanix.Core.UI.Controls;
using ICSharpCode.AvalonEdit.Snippets;
using SQLPro.Core.Chilkat;
using SQLPro.Core.UI.ConnectionScreen;
using System;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace SQLPro.Core.Preferences
{
    /// <summary>
    /// Interaction logic for SQLProPreferencesWindow.xaml
    /// </summary>
    public partial class SQLProPreferencesWindow : HSCustomWindow
    {
        // We will only cause a theme reload if the theme was changed.
        private Boolean themeChanged = false;
        
        /// <summary>
        /// Set at the end of InitializeUI and never cleared. The theme SelectionChanged handler
        /// therefore ignores only selections made during the first population, not those caused
        /// when Defaults reruns InitializeUI.
        /// </summary>
        private Boolean UIInitialized = false;

        public SQLProPreferencesWindow()
        {
            InitializeComponent();

            // InitializeUI reads and sets the named controls created by InitializeComponent, so it
            // has to run after it.
            this.InitializeUI();
        }

        /// <summary>
        /// Also called by DefaultsButton_Click after RestoreDefaults. It must therefore set every
        /// control from the singleton rather than rely on the state of a freshly created window.
        /// </summary>
        public void InitializeUI()
        {
            // ConnectionTab View
            {
                this.ShowLineNumbersCheckbox.IsChecked = SQLProPreferences.Instance.ShowLineNumbers;

                this.QueryEditorLineWrapCheckbox.IsChecked = SQLProPreferences.Instance.QueryEditorLineWrap;

                this.EnableAutoCompleteCheckbox.IsChecked = SQLProPreferences.Instance.EnableAutoComplete;

                // The enum value is used directly as the item index, and Apply casts the index
                // back. The enum's numeric values must line up with the two combo items in XAML
                // order.
                this.ExecuteQueryInRangeComboBox.SelectedIndex = (Int32)SQLProPreferences.Instance.QueryExecutionStyle;
            }

            // KeyboardTab View
            {
                // Each shortcut is null-checked because Copy is read from the stored object. A
                // missing shortcut leaves the editor's Hotkey null, and Apply later stores
                // whatever Hotkey the editor holds, null included.
                this.QueryExecutionKeyboardShortcut.Hotkey = (SQLProPreferences.Instance.QueryMenuKeyboardShortcut == null ? null : SQLProPreferences.Instance.QueryMenuKeyboardShortcut.Copy);
                this.QueryExecutionKeyboardShortcut.DefaultHotkey = SQLProPreferences.DefaultQueryMenuKeyboardShortcut;
            
                this.FormatQueryKeyboardShortcut.Hotkey = (SQLProPreferences.Instance.FormatQueryKeyboardShortcut == null ? null : SQLProPreferences.Instance.FormatQueryKeyboardShortcut.Copy);
                this.FormatQueryKeyboardShortcut.DefaultHotkey = SQLProPreferences.DefaultFormatQueryKeyboardShortcut;

                this.HideShowQueryShortcut.Hotkey = (SQLProPreferences.Instance.HideShowQueryResultsShortcut == null ? null : SQLProPreferences.Instance.HideShowQueryResultsShortcut.Copy);
                this.HideShowQueryShortcut.DefaultHotkey = SQLProPreferences.DefaultHideShowQueryResultsShortcut;

                // With no stored CSV settings, a comma separator and a double-quote qualifier are
                // used. The property setters turn these characters into item text.
                if (SQLProPreferences.Instance.CSVPreferences != null)
                {
                    this.KeyboardCSVFieldSeparator = SQLProPreferences.Instance.CSVPreferences.FieldSeparator;
                    this.KeyboardCSVFieldQualifier = SQLProPreferences.Instance.CSVPreferences.FieldQualifier;
                }
                else
                {
                    this.KeyboardCSVFieldSeparator = ",";
                    this.KeyboardCSVFieldQualifier = "\"";
                }
            }

            // VisualsTab View
            {
                // Only Dark selects index 1, and any other theme value shows as Light. Apply
                // likewise writes Light for every index other than 1.
                if (SQLProPreferences.Instance.ApplicationTheme == Jalsanix.Core.ApplicationTheme.Dark)
                {
                    this.SQLProThemeComboBox.SelectedIndex = 1;
                }
                else
                {
                    this.SQLProThemeComboBox.SelectedIndex = 0;
                }

                // Builds the text an item for this size would have, so 12 becomes "12 pt", and
                // selects the item whose Content matches exactly. The default item reads "14 pt
                // (Default)", so 14 never matches in the loop and is handled by the check below. A
                // size with no item, such as 15, leaves the selection as it was.
                String queryFontSizeText = String.Format("{0} pt", SQLProPreferences.Instance.QueryEditorFontSize.ToString());
                foreach (ComboBoxItem comboBoxItem in this.QueryEditorFontSizeComboBox.Items.OfType<ComboBoxItem>())
                {
                    if (comboBoxItem.Content.ToString().Equals(queryFontSizeText))
                    {
                        this.QueryEditorFontSizeComboBox.SelectedItem = comboBoxItem;
                    }
                }

                // Maps a size of 14 to index 0, the "14 pt (Default)" item.
                if ("14 pt".Equals(queryFontSizeText))
                {
                    this.QueryEditorFontSizeComboBox.SelectedIndex = 0;
                }
            }

            // QueryFormatterTab View
            {
                // Each setter turns the action into item text with
                // SQLProQueryFormatterActionHelper.ToString and selects the matching item. Text
                // that matches no item leaves the selection as it was.
                this.KeywordsFormatter = SQLProPreferences.Instance.QueryFormatterKeywordsAction;
                this.FunctionsFormatter = SQLProPreferences.Instance.QueryFormatterFunctionsAction;
                this.TablesAndColumnsFormatter = SQLProPreferences.Instance.QueryFormatterTablesAndColumnsAction;
            }

            // Set last so that the theme SelectionChanged raised by the selection above is not
            // counted as a user change.
            this.UIInitialized = true;
        }

        /// <summary>
        /// OnSourceInitialized is raised once the native window handle exists. Work that needs the
        /// handle can happen here but not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }
        
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes every control back into the singleton tab by tab, then saves with SaveAndUpdate.
        /// Both Apply handlers stop without touching the theme or closing when this returns false.
        /// errorMessage starts empty before any step runs.
        /// </summary>
        private bool Apply(out string errorMessage)
        {
            errorMessage = string.Empty;

            // Connections Tab
            {
                // A null IsChecked, the indeterminate state of a three-state CheckBox, is stored
                // as true.
                SQLProPreferences.Instance.ShowLineNumbers = (this.ShowLineNumbersCheckbox.IsChecked ?? true);
                SQLProPreferences.Instance.QueryEditorLineWrap = (this.QueryEditorLineWrapCheckbox.IsChecked ?? true);
                SQLProPreferences.Instance.EnableAutoComplete = (this.EnableAutoCompleteCheckbox.IsChecked ?? true);

                SQLProPreferences.Instance.QueryExecutionStyle = (SQLProQueryCursorHighlightMode)this.ExecuteQueryInRangeComboBox.SelectedIndex;
            }

            // Keyboard Tab
            {
                SQLProPreferences.Instance.QueryMenuKeyboardShortcut = this.QueryExecutionKeyboardShortcut.Hotkey;
                SQLProPreferences.Instance.FormatQueryKeyboardShortcut = this.FormatQueryKeyboardShortcut.Hotkey;
                SQLProPreferences.Instance.HideShowQueryResultsShortcut = this.HideShowQueryShortcut.Hotkey;
                // A new HSCSVPreferences is built from the two combo-backed properties each time,
                // replacing the stored object instead of editing it.
                SQLProPreferences.Instance.CSVPreferences = new HSCSVPreferences()
                {
                    FieldSeparator = this.KeyboardCSVFieldSeparator,
                    FieldQualifier = this.KeyboardCSVFieldQualifier
                };
            }

            // Visuals Tab
            {
                if (this.SQLProThemeComboBox.SelectedIndex == 1)
                {
                    SQLProPreferences.Instance.ApplicationTheme = Jalsanix.Core.ApplicationTheme.Dark;
                }
                else
                {
                    SQLProPreferences.Instance.ApplicationTheme = Jalsanix.Core.ApplicationTheme.Light;
                }

                // Cuts the selected text at the first "pt" and parses what is left. "12 pt" gives
                // 12, and "14 pt (Default)" also gives 14 because everything from "pt" on is
                // dropped. ComboBox.Text here is the selected item's text.
                UInt32 uQueryEditorFontSize = 14;
                String sQueryEditorFontSizeText = this.QueryEditorFontSizeComboBox.Text;
                sQueryEditorFontSizeText = sQueryEditorFontSizeText.Substring(0, sQueryEditorFontSizeText.IndexOf("pt")).Trim();
                UInt32.TryParse(sQueryEditorFontSizeText, out uQueryEditorFontSize);
                SQLProPreferences.Instance.QueryEditorFontSize = uQueryEditorFontSize;
            }

            // QueryFormatter View
            {
                // The getters below turn the selected item text back into actions. When the text
                // is empty, they fall back to Uppercase, or to ReplaceFromDatabase for tables and
                // columns.
                SQLProPreferences.Instance.QueryFormatterKeywordsAction = this.KeywordsFormatter;
                SQLProPreferences.Instance.QueryFormatterFunctionsAction = this.FunctionsFormatter;
                SQLProPreferences.Instance.QueryFormatterTablesAndColumnsAction = this.TablesAndColumnsFormatter;
            }

            // Save our prefereces
            SQLProPreferences.Instance.SaveAndUpdate();

            return true;
        }

        /// <summary>
        /// Translates between a separator character and the item text of CSVFieldSeparatorComboBox.
        /// The getter maps the selected text to its character and returns a comma for any other
        /// text. The setter maps the character to text, so null, empty or an unknown value such as
        /// ":" selects Comma.
        /// </summary>
        private string KeyboardCSVFieldSeparator
        {
            get
            {
                // With no SelectedValuePath set, SelectedValue is the selected ComboBoxItem
                // itself. The text comparisons below ignore case.
                String selectedItem = (CSVFieldSeparatorComboBox.SelectedValue as ComboBoxItem).Content.ToString();
                if (selectedItem.Equals("Comma", StringComparison.OrdinalIgnoreCase))
                {
                    return ",";
                }
                else if (selectedItem.Equals("Tab", StringComparison.OrdinalIgnoreCase))
                {
                    return "\t";
                }
                else if (selectedItem.Equals("Semicolon", StringComparison.OrdinalIgnoreCase))
                {
                    return ";";
                }
                else if (selectedItem.Equals("Pipe", StringComparison.OrdinalIgnoreCase))
                {
                    return "|";
                }
                return ",";
            }
            set
            {
                if (String.IsNullOrEmpty(value) || value.Equals(","))
                {
                    value = "Comma";
                }
                else if (value.Equals("\t"))
                {
                    value = "Tab";
                }
                else if (value.Equals(";"))
                {
                    value = "Semicolon";
                }
                else if (value.Equals("|"))
                {
                    value = "Pipe";
                }
                else
                {
                    value = "Comma";
                }

                // ComboboxSelectByText matches exactly and case-sensitively, so the names above
                // must equal the XAML item Content character for character.
                this.ComboboxSelectByText(CSVFieldSeparatorComboBox, value);
            }
        }

        /// <summary>
        /// The same mapping for the qualifier. A double quote maps to "Double quote" and a single
        /// quote to "Single quote". Anything else, including null or empty, selects Double quote,
        /// and the getter returns a double quote for unknown text.
        /// </summary>
        private string KeyboardCSVFieldQualifier
        {
            get
            {
                String selectedItem = (CSVQualifierComboBox.SelectedValue as ComboBoxItem).Content.ToString();
                if (selectedItem.Equals("Double quote", StringComparison.OrdinalIgnoreCase))
                {
                    return "\"";
                }
                else if (selectedItem.Equals("Single quote", StringComparison.OrdinalIgnoreCase))
                {
                    return "'";
                }
                return "\"";
            }
            set
            {
                if (String.IsNullOrEmpty(value) || value.Equals("\""))
                {
                    value = "Double quote";
                }
                else if (String.IsNullOrEmpty(value) || value.Equals("'"))
                {
                    value = "Single quote";
                }
                else
                {
                    value = "Double quote";
                }

                this.ComboboxSelectByText(CSVQualifierComboBox, value);
            }
        }

        /// <summary>
        /// The getter reads the selected item's Content with "as string", so empty or non-string
        /// content falls back to Uppercase, and any other text goes through
        /// SQLProQueryFormatterActionHelper.FromString. The setter goes the other way through
        /// ToString, and the selection changes only if that text equals an item's Content.
        /// </summary>
        public SQLProQueryFormatterAction KeywordsFormatter
        {
            get
            {
                String selectedItem = (KeywordsFormatterComboBox.SelectedItem as ComboBoxItem).Content as string;

                if (String.IsNullOrEmpty(selectedItem))
                {
                    return SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase;
                }

                return SQLProQueryFormatterActionHelper.FromString(selectedItem);
            }
            set
            {
                String text = SQLProQueryFormatterActionHelper.ToString(value);
                this.ComboboxSelectByText(KeywordsFormatterComboBox, text);
            }
        }

        public SQLProQueryFormatterAction FunctionsFormatter
        {
            get
            {
                String selectedItem = (FunctionsFormatterComboBox.SelectedItem as ComboBoxItem).Content as string;

                if (String.IsNullOrEmpty(selectedItem))
                {
                    return SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase;
                }

                return SQLProQueryFormatterActionHelper.FromString(selectedItem);
            }
            set
            {
                String text = SQLProQueryFormatterActionHelper.ToString(value);
                this.ComboboxSelectByText(FunctionsFormatterComboBox, text);
            }
        }

        /// <summary>
        /// Works like the two properties above, except that empty text falls back to
        /// ReplaceFromDatabase. That action has its own fifth item only in this combo.
        /// </summary>
        public SQLProQueryFormatterAction TablesAndColumnsFormatter
        {
            get
            {
                String selectedItem = (TablesAndColumnsFormatterComboBox.SelectedItem as ComboBoxItem).Content as string;

                if (String.IsNullOrEmpty(selectedItem))
                {
                    return SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase;
                }

                return SQLProQueryFormatterActionHelper.FromString(selectedItem);
            }
            set
            {
                String text = SQLProQueryFormatterActionHelper.ToString(value);
                this.ComboboxSelectByText(TablesAndColumnsFormatterComboBox, text);
            }
        }

        /// <summary>
        /// Saves through Apply and keeps the window open. The theme update runs only when
        /// themeChanged is set, and since nothing here clears the flag, every later Apply from this
        /// window runs it again.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = string.Empty;

            if (false == Apply(out errorMessage))
            {
                return;
            }

            // Uses the theme value that Apply has just written to the singleton, so this has to
            // come after Apply.
            if (this.themeChanged == true)
            {
                // Update our theme
                ApplicationPrefereces.Instance.RaiseApplicationThemeUpdated();
                ApplicationPrefereces.Instance.UpdateApplicationTheme(SQLProPreferences.Instance.ApplicationTheme);
            }
        }

        /// <summary>
        /// Runs the same sequence as ApplyButton_Click and then closes. A false result from Apply
        /// keeps the window open with its current values.
        /// </summary>
        private void ApplyAndCloseButton_Click(object sender, RoutedEventArgs e)
        {
            String errorMessage = String.Empty;

            if (!Apply(out errorMessage))
            {
                return;
            }

            if (this.themeChanged == true)
            {
                // Update our theme
                ApplicationPrefereces.Instance.RaiseApplicationThemeUpdated();
                ApplicationPrefereces.Instance.UpdateApplicationTheme(SQLProPreferences.Instance.ApplicationTheme);
            }

            this.Close();
        }

        /// <summary>
        /// Selects the first item whose Content text equals selectText in an ordinal,
        /// case-sensitive comparison. Null or empty text, or no match, leaves the selection
        /// unchanged. The foreach casts every item to ComboBoxItem, so any combo passed here must
        /// hold only ComboBoxItem entries.
        /// </summary>
        private void ComboboxSelectByText(ComboBox comboBox, String selectText)
        {
            if (String.IsNullOrEmpty(selectText))
            {
                return;
            }

            foreach (ComboBoxItem comboBoxItem in comboBox.Items)
            {
                if (comboBoxItem.Content.ToString().Equals(selectText))
                {
                    comboBox.SelectedItem = comboBoxItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Captures the calling thread's dispatcher before the task starts, so fn is queued back
        /// onto that thread after the task sleeps msec milliseconds. For example, DelayCall(500, f)
        /// from the UI thread runs f on the UI thread about half a second later. The call returns
        /// at once and does not report when fn runs.
        /// </summary>
        public static void DelayCall(int msec, Action fn)
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var task = new Task(() =>
            {
                System.Threading.Thread.Sleep(msec);
                dispatcher.BeginInvoke(fn);
            });
            task.Start();
        }

        /// <summary>
        /// Queues 0.2-second width and height animations on the element's dispatcher, running from
        /// the current ActualWidth and ActualHeight to the given size. Because BeginInvoke only
        /// queues the lambda, the animations start after EndInit. HoldEnd keeps the target size
        /// afterwards, and while the animations hold, setting Width or Height directly has no
        /// visible effect.
        /// </summary>
        private static void AnimateWindowSize(FrameworkElement window, double width, double height)
        {
            window.BeginInit();
            window.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                DoubleAnimation animateWidth = new DoubleAnimation();
                animateWidth.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                animateWidth.From = window.ActualWidth;
                animateWidth.To = width;
                animateWidth.FillBehavior = FillBehavior.HoldEnd;

                DoubleAnimation animateHeight = new DoubleAnimation();
                animateHeight.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                animateHeight.From = window.ActualHeight;
                animateHeight.To = height;
                animateHeight.FillBehavior = FillBehavior.HoldEnd;

                window.BeginAnimation(FrameworkElement.WidthProperty, animateWidth);
                window.BeginAnimation(FrameworkElement.HeightProperty, animateHeight);
            }));
            window.EndInit();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Removes every saved connection of every database kind, after asking.
        /// </summary>
        private void ClearAllConnectionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Remove every saved connection? This cannot be undone.", "Clear all connections",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (var registrationObject in SQLProConnectionScreenWindowController.RegisteredConnections
                .Where(r => null != r && null != r.RecentConnectionHelper))
            {
                foreach (var dbc in registrationObject.RecentConnectionHelper.DBCs().ToList())
                {
                    registrationObject.RecentConnectionHelper.RemoveDBCByID(dbc.ConnectionId);
                }
            }
        }
        
        /// <summary>
        /// Opens the dialog with this window as Owner, so CenterOwner places it over the
        /// preferences window. ShowDialog blocks this window until the dialog closes.
        /// </summary>
        private void SetMasterPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            SetMasterPasswordWindow setMasterPasswordWindow = new SetMasterPasswordWindow();
            setMasterPasswordWindow.Owner = this;
            setMasterPasswordWindow.ShowDialog();
        }

        private void ClearMasterPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(SQLProPreferences.Instance.MasterPassword))
            {
                return;
            }

            if (MessageBox.Show(this, "Clear the master password?", "Clear master password",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            SQLProPreferences.Instance.MasterPassword = null;
            SQLProPreferences.Instance.SaveAndUpdate();
        }

        /// <summary>
        /// The singleton is reset first and the controls are then reloaded from it. If the reload
        /// changes the theme selection, themeChanged is set, so the next Apply also updates the
        /// theme.
        /// </summary>
        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            SQLProPreferences.Instance.RestoreDefaults();

            // Reinit our UI to default values
            this.InitializeUI();
        }

        /// <summary>
        /// Ignores selection events raised before the window and the first InitializeUI have
        /// finished, so loading the stored theme does not count as a change.
        /// </summary>
        private void SQLProThemeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized || !this.UIInitialized)
            {
                return;
            }

            this.themeChanged = true;
        }

        private void ExecuteQueryInRangeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
