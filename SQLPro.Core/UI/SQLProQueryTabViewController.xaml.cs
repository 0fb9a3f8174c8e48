/*
 * One query tab: the query editor over the results of its last run. A run splits the editor's text
 * (or its selection) into statements with the connection's splitter and runs them off the UI
 * thread through the connection pool; each result set then shows in its own results grid and every
 * statement's messages in the Messages tab. The tab also saves its text to a file, formats it,
 * switches its connection's database, and opens the query history and the favourites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Jalsanix.Core;
using Jalsanix.Core.MacOSCompatibility;
using Jalsanix.Core.UI.Controls;
using Jalsanix.UWP;
using SQLPro.Core.Business;
using SQLPro.Core.Favorites;
using SQLPro.Core.History;
using SQLPro.Core.Preferences;
using SQLPro.Core.QueryFormatter;
using SQLPro.Core.QueryLoader;
using SQLPro.Core.UI.Datagrid;

namespace SQLPro.Core.UI
{
    /// <summary>
    /// Interaction logic for SQLProQueryTabViewController.xaml
    /// </summary>
    public partial class SQLProQueryTabViewController : SQLProTabControl
    {
        #region Delegates and Events
        /// <summary>
        /// OnStartedRunningQuery is raised once the tab has entered its running state, and
        /// OnFinishedRunningQuery after the results are shown and the Run button is enabled again.
        /// </summary>
        public delegate void RunningQueryHandler(SQLProQueryTabViewController sender);
        public event RunningQueryHandler OnStartedRunningQuery;
        public event RunningQueryHandler OnFinishedRunningQuery;

        /// <summary>
        /// Raised only after Save As has written the file successfully, with the new path.
        /// </summary>
        public delegate void FilePathChangedHandler(SQLProQueryTabViewController sender, string newFilePath);
        public event FilePathChangedHandler OnFilePathChanged;

        /// <summary>
        /// Asked by the database picker for the connected servers and by SwitchDatabase for a
        /// connection by id; with no handler the picker shows "No connections" and a switch does
        /// nothing.
        /// </summary>
        public event SQLProMainTabController.AllPossibleServerDatabasePickerEntriesHandler AllPossibleServerDatabasePickerEntries;
        public event SQLProMainTabController.DbcForConnectionIdHandler DbcForConnectionId;

        /// <summary>
        /// Raised by the history window's restore when the query should open elsewhere; the tab
        /// passes its own current connection along.
        /// </summary>
        public delegate void RequestQueryInNewTabHandler(string query, SQLProDBC dbc);
        public event RequestQueryInNewTabHandler OnRequestQueryInNewTab;
        #endregion

        private SQLProDBC dbc;
        /// <summary>
        /// Guards against starting a second run; it is set in ExecuteUserQuery and cleared in
        /// FinishedRunningQuery, which the background task posts back through the Dispatcher.
        /// </summary>
        private bool isRunningQuery = false;
        /// <summary>
        /// True while the tab itself fills the editor from a file, so QueryTextEditor_TextChanged
        /// does not count that as an edit.
        /// </summary>
        private bool isSettingText = false;

        /// <summary>
        /// Null or empty for an unsaved tab, which makes SaveQuery fall through to SaveQueryAs.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Set by any edit of the text after it was loaded or saved.
        /// </summary>
        public bool HasBeenModified { get; private set; }

        /// <summary>
        /// A null or empty filePath opens an empty, unmodified tab with no connection.
        /// </summary>
        public SQLProQueryTabViewController(string filePath)
        {
            InitializeComponent();

            // The handlers are attached before the file text is set, so that first TextChanged
            // does reach QueryTextEditor_TextChanged and is ignored only because isSettingText is
            // true.
            this.queryTextEditor.TextChanged += QueryTextEditor_TextChanged;
            this.queryTextEditor.OnFormatQuery += (sender, e) => this.FormatPrettyPrint();
            this.queryTextEditor.SelectionChanged += (sender, e) => this.UpdateCurrentQueryRange();

            if (!string.IsNullOrEmpty(filePath))
            {
                this.FilePath = filePath;

                try
                {
                    // The flag stays set through the catch as well, since finally runs after it,
                    // so neither the file text nor the error text marks the tab modified; FilePath
                    // is kept even when the read fails, so a later SaveQuery writes to that same
                    // path.
                    this.isSettingText = true;
                    this.queryTextEditor.Text = File.ReadAllText(filePath);
                }
                catch (Exception e)
                {
                    HSLogHelper.LogError("Failed to open query file.", e);
                    this.queryTextEditor.Text = "/* Failed to open the file with error:\r\n" + e.Message + "\r\n*/";
                }
                finally
                {
                    this.isSettingText = false;
                }
            }

            // Shows "Not connected", since no connection has been set yet.
            this.UpdateConnectionDisplay();
        }

        /// <summary>
        /// The connection the tab's queries run on; setting it loads the connection's highlighting
        /// and autocomplete words into the editor.
        /// </summary>
        public SQLProDBC DBC
        {
            get => dbc;
            set
            {
                // Assigning null clears the display and skips the highlighter and autocomplete
                // setup; a helper subscribed for an earlier connection keeps its subscription
                // until it fires, when the handler removes it.
                dbc = value;
                this.UpdateConnectionDisplay();

                if (null == dbc)
                    return;

                this.queryTextEditor.SetHighlighter(dbc.HighlighterName);

                // Words are pushed into the editor at once from whatever the helper holds, and
                // again from AutocompleteHelper_OnAutocompleteLoaded when the loaded event fires.
                var autocompleteHelper = dbc.AutocompleteHelper();
                autocompleteHelper.OnAutocompleteLoaded += AutocompleteHelper_OnAutocompleteLoaded;
                autocompleteHelper.BeginLoadingAutocomplete();

                this.SetAutocompleteKeywords(autocompleteHelper);
            }
        }

        private void UpdateConnectionDisplay()
        {
            if (null == dbc)
            {
                this.ConnectionTextBlock.Text = "Not connected";
                return;
            }

            var server = dbc.Alias ?? dbc.Host;
            // The alias wins over the host only when it is not null; e.g. host db01 with database
            // sales shows "db01 - sales", and with an empty database just "db01".
            this.ConnectionTextBlock.Text = string.IsNullOrEmpty(dbc.Database) ? server : string.Format("{0} - {1}", server, dbc.Database);
        }

        private void SetAutocompleteKeywords(SQLProAutocompleteHelper autocompleteHelper)
        {
            this.queryTextEditor.SetAutocompleteKeywords(autocompleteHelper.AllKeywords(),
                autocompleteHelper.AllFunctions(),
                autocompleteHelper.AllSchemas(),
                autocompleteHelper.AllTables(),
                autocompleteHelper.AllColumns(),
                autocompleteHelper.AllFavorites());
        }

        private void AutocompleteHelper_OnAutocompleteLoaded(SQLProAutocompleteHelper autocompleteHelper)
        {
            // Unsubscribing first makes the handler run at most once per subscription, and the
            // check below compares against whatever the current connection's AutocompleteHelper()
            // returns now.
            autocompleteHelper.OnAutocompleteLoaded -= AutocompleteHelper_OnAutocompleteLoaded;

            // The tab may have moved to another connection meanwhile.
            if (null == dbc || autocompleteHelper != dbc.AutocompleteHelper())
                return;

            this.SetAutocompleteKeywords(autocompleteHelper);
        }

        /// <summary>
        /// Marks the statement under the caret while the preferences run the statement at the
        /// cursor.
        /// </summary>
        private void UpdateCurrentQueryRange()
        {
            // The range stays NotFoundRange when there is no connection, the preference is
            // disabled, or no statement holds the caret.
            var currentQueryRange = NSRange.NotFoundRange;

            if (null != dbc && SQLProQueryCursorHighlightMode.SQLProQueryCursorHighlightModeDisabled != SQLProPreferences.Instance.QueryExecutionStyle)
            {
                uint cursorLocation = (uint)this.queryTextEditor.SelectionStart;
                // currentQueryRange is read after SplitQuery returns, so only a callback made
                // during SplitQuery changes the mark.
                dbc.CreateQuerySplitter(queryDetails =>
                {
                    var details = StatementAtLocation(queryDetails, cursorLocation);
                    if (null != details)
                        currentQueryRange = details.QueryRange;
                }).SplitQuery(this.queryTextEditor.Text);
            }

            this.queryTextEditor.SetCurrentQueryRange(currentQueryRange);
        }

        /// <summary>
        /// The statement whose range holds the location, or null.
        /// </summary>
        private static HSQueryDetails StatementAtLocation(IEnumerable<HSQueryDetails> queryDetails, uint location)
        {
            // Both bounds are inclusive and FirstOrDefault goes in splitter order, so when one
            // statement's MaxRange equals the next one's Location, a caret there picks the earlier
            // statement.
            return queryDetails.FirstOrDefault(d => location >= d.QueryRange.Location && location <= d.QueryRange.MaxRange);
        }

        private void QueryTextEditor_TextChanged(object sender, EventArgs e)
        {
            // Once set, the flag stays set until WriteQueryFile succeeds; undoing back to the
            // saved text does not clear it.
            if (!this.isSettingText)
                this.HasBeenModified = true;
        }

        #region SQLProTabControl
        public override void TabWillLoseFocus()
        {
            this.queryTextEditor.CancelAutocomplete();
        }

        public override void TabWillReceiveFocus()
        {
            this.queryTextEditor.Focus();
        }
        #endregion

        #region Loading
        /// <summary>
        /// Puts the loader's query into the editor, and runs it when asked to.
        /// </summary>
        public void BeginLoadingQuery(HSQueryLoader queryLoader, bool runQuery)
        {
            if (null == queryLoader)
                return;

            // This placeholder and the loaded or failure text are set without isSettingText, so
            // loading a query marks the tab modified.
            this.queryTextEditor.Text = "/* Loading query... */";

            queryLoader.BeginLoadingQuery(this.DBC, (string loadedQuery) =>
            {
                this.queryTextEditor.Text = loadedQuery;
                // Putting the caret at offset 0 means a run at the cursor picks the statement
                // holding offset 0, if any.
                this.queryTextEditor.SelectionStart = 0;

                if (runQuery)
                    this.ExecuteUserQuery();
            }, (string failureMessage) =>
            {
                this.queryTextEditor.Text = "/* Failed to load query with error:\r\n" + failureMessage + "\r\n*/";
            });
        }
        #endregion

        #region Running
        /// <summary>
        /// Runs the selected text, or else the whole text (or, when the preferences ask for it,
        /// the statement at the cursor).
        /// </summary>
        public void ExecuteUserQuery()
        {
            // A second call while a run is in flight does nothing; the Run button is also disabled
            // for that time.
            if (this.isRunningQuery)
                return;

            var runDBC = this.DBC;
            if (null == runDBC)
            {
                MessageBox.Show(Window.GetWindow(this), "Connect to a server before running a query.", "No connection", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Selection and caret are read here, before the task starts. Only when the selection
            // is empty or whitespace does the whole text run, and only then can the run narrow to
            // the statement at the cursor, because only then do the splitter's offsets match the
            // editor's.
            string queryText = this.queryTextEditor.SelectedText;
            uint cursorLocation = (uint)this.queryTextEditor.SelectionStart;
            bool runStatementAtCursor = false;

            if (string.IsNullOrWhiteSpace(queryText))
            {
                queryText = this.queryTextEditor.Text;
                runStatementAtCursor = SQLProPreferences.Instance.QueryExecutionStyle == SQLProQueryCursorHighlightMode.SQLProQueryCursorHighlightModeEnabledAsDefault;
            }

            // An empty or all-whitespace editor starts nothing and raises no events.
            if (string.IsNullOrWhiteSpace(queryText))
                return;

            this.isRunningQuery = true;
            this.RunButton.IsEnabled = false;
            this.MessagesTextBox.Text = "Running query...";
            // The Messages tab is brought forward so the "Running query..." text shows during the
            // run.
            this.ResultsTabControl.SelectedItem = this.MessagesTabItem;
            OnStartedRunningQuery?.Invoke(this);

            // runDBC, queryText and the caret position were captured beforehand, so switching the
            // tab's connection mid-run does not change this run; LongRunning asks the scheduler
            // for a dedicated thread.
            Task.Factory.StartNew(() =>
            {
                var resultSetHelper = new HSDatabaseResultSetHelper();
                string errorMessage = string.Empty;

                try
                {
                    // The query goes into the history before it is split or run, so runs that fail
                    // are recorded too.
                    SQLProQueryHistoryHelper.Instance.AddQueryToHistory(queryText, runDBC);

                    IList<HSQueryDetails> queryDetails = new List<HSQueryDetails>();
                    // If the splitter does not call back during SplitQuery, the empty list stays
                    // and is what gets executed; the same happens at the cursor when no statement
                    // holds it.
                    runDBC.CreateQuerySplitter(splitQueries => queryDetails = splitQueries).SplitQuery(queryText);

                    if (runStatementAtCursor)
                    {
                        var statement = StatementAtLocation(queryDetails, cursorLocation);
                        queryDetails = null == statement ? new List<HSQueryDetails>() : new List<HSQueryDetails>() { statement };
                    }

                    SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string queryError) =>
                    {
                        // resultSetHelper goes by ref on the captured variable, so any replacement
                        // made here is the object FinishedRunningQuery receives.
                        client.ExecuteQueryDetails(queryDetails, ref resultSetHelper, () => { }, ref queryError);
                    }, runDBC, ref errorMessage, true, true);
                }
                catch (Exception e)
                {
                    // The exception becomes errorMessage and the Dispatcher call below still runs,
                    // so a failure does not leave the tab stuck in its running state.
                    HSLogHelper.LogError("Failed to run query.", e);
                    errorMessage = e.Message;
                }

                this.Dispatcher.BeginInvoke(new Action(() => this.FinishedRunningQuery(runDBC, resultSetHelper, errorMessage)));
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Runs on the UI thread, posted by the background task through the Dispatcher.
        /// </summary>
        private void FinishedRunningQuery(SQLProDBC runDBC, HSDatabaseResultSetHelper resultSetHelper, string errorMessage)
        {
            this.ShowResults(runDBC, resultSetHelper, errorMessage);

            this.isRunningQuery = false;
            this.RunButton.IsEnabled = true;
            OnFinishedRunningQuery?.Invoke(this);

            // Only runs that end with no error message count toward the rating prompt.
            if (!string.IsNullOrEmpty(errorMessage))
                return;

            SQLProRateHelper.Instance.IncreaseQueryCompleteCount();

            // The Store asks for the rating itself; outside the Store there is nobody to ask.
            if (SQLProRateHelper.Instance.ShouldRate && HSAppStoreHelper.IsAppStore)
            {
                SQLProRateHelper.Instance.PromptToRate();
                _ = StoreReviewHelper.ShowRatingReviewDialog();
            }
        }

        private void ShowResults(SQLProDBC runDBC, HSDatabaseResultSetHelper resultSetHelper, string errorMessage)
        {
            // Keep only the Messages tab.
            foreach (var item in this.ResultsTabControl.Items.OfType<TabItem>().Where(t => t != this.MessagesTabItem).ToList())
            {
                // ToList above copies the tabs first, since removing from Items while enumerating
                // it would throw.
                this.ResultsTabControl.Items.Remove(item);
            }

            var messages = new StringBuilder();
            TabItem firstResultTab = null;
            int resultNumber = 0;

            // A result set without columns gets no tab but still adds its query and messages
            // below.
            foreach (var resultSet in resultSetHelper.ResultSets)
            {
                if (null != resultSet.ColumnNames && 0 != resultSet.ColumnNames.Count)
                {
                    var grid = new HSResultsDataGrid(runDBC)
                    {
                        ResultSetHelper = resultSetHelper,
                        ResultSet = resultSet,
                        ColumnNames = resultSet.ColumnNames
                    };

                    for (int columnIndex = 0; columnIndex < resultSet.ColumnNames.Count; columnIndex++)
                    {
                        // Each column binds by index into the row's Values, so duplicate column
                        // names still map to their own cells, and null cells show as NULL.
                        grid.Columns.Add(new HSResultsDataGridTextColumn(columnIndex, resultSet.ColumnNames[columnIndex])
                        {
                            Header = MenuHeader(resultSet.ColumnNames[columnIndex]),
                            Binding = new Binding(string.Format("Values[{0}]", columnIndex)) { TargetNullValue = "NULL" },
                            IsReadOnly = true
                        });
                    }

                    grid.ItemsSource = resultSet.Rows;

                    var resultTab = new TabItem() { Header = string.Format("Result {0}", ++resultNumber), Content = grid };
                    // After the clearing only the Messages tab remains, at index 0, so inserting
                    // at resultNumber - 1 keeps the results in order ahead of it: two grids give
                    // Result 1, Result 2, Messages.
                    this.ResultsTabControl.Items.Insert(resultNumber - 1, resultTab);
                    firstResultTab = firstResultTab ?? resultTab;

                    // The grid becomes editable once the keys of the result's table are known.
                    SQLProResultSetQueryDetailsHelper.BeginLoadingQueryDetails(resultSetHelper, resultSet, runDBC);
                }

                // Each block is the executed query, then its messages, then a blank line.
                messages.AppendLine(resultSet.ExecutedQuery);
                foreach (var message in resultSet.Messages ?? new List<string>())
                {
                    messages.AppendLine(message);
                }
                messages.AppendLine();
            }

            // The error is appended only when no result set's messages already hold that exact
            // string, so it is not shown twice.
            if (!string.IsNullOrEmpty(errorMessage) && !resultSetHelper.ResultSets.Any(r => null != r.Messages && r.Messages.Contains(errorMessage)))
            {
                messages.AppendLine(errorMessage);
            }

            this.MessagesTextBox.Text = messages.ToString();
            // A result tab is selected only after a run with no error that produced a grid;
            // otherwise the Messages tab.
            this.ResultsTabControl.SelectedItem = string.IsNullOrEmpty(errorMessage) && null != firstResultTab ? firstResultTab : this.MessagesTabItem;
        }
        #endregion

        #region Formatting
        /// <summary>
        /// Formats the text with the formatter settings of the preferences and the connection's
        /// words; undo brings the old text back.
        /// </summary>
        public void FormatPrettyPrint()
        {
            // With no connection only the preference actions apply and the word sets get no
            // connection words.
            var settings = new SQLProQueryFormatterSettings()
            {
                KeywordAction = SQLProPreferences.Instance.QueryFormatterKeywordsAction,
                FunctionAction = SQLProPreferences.Instance.QueryFormatterFunctionsAction,
                TablesAndColumnsAction = SQLProPreferences.Instance.QueryFormatterTablesAndColumnsAction,
                dbc = this.DBC
            };

            if (null != this.DBC)
            {
                var autocompleteHelper = this.DBC.AutocompleteHelper();
                // Null lists and null entries are dropped before the union.
                IEnumerable<string> Words(IEnumerable<string> words) => (words ?? new List<string>()).Where(w => null != w);
                settings.Keywords.UnionWith(Words(autocompleteHelper.AllKeywords()));
                settings.Functions.UnionWith(Words(autocompleteHelper.AllFunctions()));
                settings.TablesAndColumns.UnionWith(Words(autocompleteHelper.AllTables()));
                settings.TablesAndColumns.UnionWith(Words(autocompleteHelper.AllColumns()));
            }

            try
            {
                // If formatting throws, SetTextWithUndo is never reached, so the editor text stays
                // as it was and the error is shown.
                this.queryTextEditor.SetTextWithUndo(SQLProQueryFormatter.PrettyPrintQuery(this.queryTextEditor.Text, settings));
            }
            catch (Exception e)
            {
                HSLogHelper.LogError("Failed to format query.", e);
                MessageBox.Show(Window.GetWindow(this), e.Message, "Failed to format query", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Saving
        public void SaveQuery()
        {
            if (string.IsNullOrEmpty(this.FilePath))
            {
                this.SaveQueryAs();
                return;
            }

            // Saving to the known path asks nothing; on failure the error is shown and the
            // modified flag stays set.
            this.WriteQueryFile(this.FilePath);
        }

        public void SaveQueryAs()
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = ".sql",
                Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*",
                FileName = string.IsNullOrEmpty(this.FilePath) ? "Untitled.sql" : Path.GetFileName(this.FilePath)
            };

            // ShowDialog returns a nullable bool, so both false and null count as cancelled.
            if (saveFileDialog.ShowDialog(Window.GetWindow(this)) != true)
                return;

            // FilePath and OnFilePathChanged change only after the write succeeds; a failed write
            // keeps the old path.
            if (!this.WriteQueryFile(saveFileDialog.FileName))
                return;

            this.FilePath = saveFileDialog.FileName;
            OnFilePathChanged?.Invoke(this, this.FilePath);
        }

        private bool WriteQueryFile(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, this.queryTextEditor.Text);
                // Only a successful write clears the modified flag.
                this.HasBeenModified = false;
                return true;
            }
            catch (Exception e)
            {
                HSLogHelper.LogError("Failed to save query file.", e);
                MessageBox.Show(Window.GetWindow(this), e.Message, "Failed to save", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        #endregion

        #region Results
        public void ToggleHideShowResultsGrid()
        {
            // A row height of 0 means hidden; showing sets it back to one star, whatever height it
            // had before hiding.
            bool hidden = 0 == this.ResultsRowDefinition.Height.Value;

            this.ResultsRowDefinition.Height = hidden ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            this.ResultsSplitter.Visibility = hidden ? Visibility.Visible : Visibility.Collapsed;
            this.ResultsTabControl.Visibility = hidden ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region History and Favorites
        /// <summary>
        /// Shows the connection's query history; a restored query replaces the tab's text or opens
        /// in a new tab.
        /// </summary>
        public void ShowHistoryWindow()
        {
            var historyControl = new QueryHistoryWindow();
            var historyWindow = new HSCustomWindow()
            {
                Title = "Query History",
                Content = historyControl,
                Owner = Window.GetWindow(this),
                Width = 700,
                Height = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The history works without a connection, so DBC may be null here.
            historyControl.DBC = this.DBC;
            // The window is closed before the query is used; with no subscriber to
            // OnRequestQueryInNewTab a new-tab request does nothing.
            historyControl.OnRestoreQuery += (string query, bool newTab) =>
            {
                historyWindow.Close();

                if (newTab)
                    OnRequestQueryInNewTab?.Invoke(query, this.DBC);
                else
                    this.queryTextEditor.SetTextWithUndo(query);
            };

            // Modal, so the method returns only after the window is closed.
            historyWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the favourites; selected text comes along as a new favourite.
        /// </summary>
        public void ShowFavoritesWindow()
        {
            if (null == this.DBC)
            {
                MessageBox.Show(Window.GetWindow(this), "Connect to a server before editing favorites.", "No connection", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var favoritesWindow = new FavoritesWindow(this.DBC) { Owner = Window.GetWindow(this) };

            // A whitespace-only selection adds no favourite.
            if (!string.IsNullOrWhiteSpace(this.queryTextEditor.SelectedText))
            {
                favoritesWindow.AddAndSelectFavorite(new SQLProFavoriteQuery() { Name = "New favorite query", Query = this.queryTextEditor.SelectedText });
            }

            // Only a true dialog result reloads the editor's words, which include AllFavorites.
            if (favoritesWindow.ShowDialog() == true)
            {
                this.SetAutocompleteKeywords(this.DBC.AutocompleteHelper());
            }
        }
        #endregion

        #region Database picker
        /// <summary>
        /// Lists the connected servers and their databases under the Database button; picking one
        /// moves the tab to it.
        /// </summary>
        public void ShowServerDatabasePicker()
        {
            // With no handler the list is empty and the menu shows a disabled "No connections"
            // item.
            var entries = AllPossibleServerDatabasePickerEntries?.Invoke() ?? new List<SQLProServerDatabasePickerEntry>();
            var menu = new ContextMenu() { PlacementTarget = this.DatabaseButton, Placement = PlacementMode.Bottom };

            foreach (var entry in entries)
            {
                // IsSelected is written back onto each entry object the event handed over.
                entry.IsSelected = null != this.DBC && entry.ConnectionId.Equals(this.DBC.ConnectionId);

                var connectionId = entry.ConnectionId;
                var serverItem = new MenuItem() { Header = MenuHeader(entry.ServerDisplay), IsChecked = entry.IsSelected };

                // A server with no listed databases is itself the target: clicking it switches
                // connection and keeps that connection's own database.
                if (null == entry.DatabaseEntries || !entry.DatabaseEntries.Any())
                {
                    serverItem.Click += (sender, e) => this.SwitchDatabase(connectionId, null);
                }
                else
                {
                    foreach (var databaseName in entry.DatabaseEntries)
                    {
                        // this.DBC.Database is read only when entry.IsSelected is true, which
                        // already requires a non-null DBC, since && short-circuits.
                        var databaseItem = new MenuItem()
                        {
                            Header = MenuHeader(databaseName),
                            IsChecked = entry.IsSelected && string.Equals(databaseName, this.DBC.Database)
                        };
                        databaseItem.Click += (sender, e) => this.SwitchDatabase(connectionId, databaseName);
                        serverItem.Items.Add(databaseItem);
                    }
                }

                menu.Items.Add(serverItem);
            }

            if (0 == menu.Items.Count)
            {
                menu.Items.Add(new MenuItem() { Header = "No connections", IsEnabled = false });
            }

            // Opening it in code with PlacementTarget shows the menu under the Database button
            // without a right click.
            menu.IsOpen = true;
        }

        /// <summary>
        /// A menu or column header shows an underscore only when it is doubled.
        /// </summary>
        private static string MenuHeader(string text)
        {
            // Example: order_items becomes order__items, which shows as order_items; null becomes
            // empty.
            return (text ?? string.Empty).Replace("_", "__");
        }

        private void SwitchDatabase(string connectionId, string databaseName)
        {
            // Nothing happens if no handler answers or it returns null.
            var connectionDBC = DbcForConnectionId?.Invoke(connectionId);
            if (null == connectionDBC)
                return;

            // The tab works on the object Clone() returns and then sets only the database; a null
            // databaseName keeps the connection's own.
            var newDBC = connectionDBC.Clone();
            if (null != databaseName)
                newDBC.Database = databaseName;

            // Goes through the DBC setter, which refreshes the display, the highlighter and the
            // autocomplete words.
            this.DBC = newDBC;
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// The toolbar handlers only forward to the public methods, which other code can call
        /// directly as well.
        /// </summary>
        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            this.ExecuteUserQuery();
        }

        private void DatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowServerDatabasePicker();
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            this.FormatPrettyPrint();
        }

        private void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowHistoryWindow();
        }

        private void FavoritesButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowFavoritesWindow();
        }

        private void HideShowResultsButton_Click(object sender, RoutedEventArgs e)
        {
            this.ToggleHideShowResultsGrid();
        }
        #endregion
    }
}
