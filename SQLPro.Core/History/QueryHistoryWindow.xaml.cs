/*
 * Code-behind for a window that browses one connection's saved query history. Assigning DBC sets
 * up the editor's highlighter and autocomplete and loads the history into AllQueriesForDBC, which
 * Queries points at until a search replaces it with a filtered list. QueryIndex is a zero-based
 * position in Queries, while QueryCount is recomputed only by Init_data, so the bounds checks and
 * the position label follow the count from the last Init_data call. Buttons and Ctrl+Left/Right
 * move the index, and restoring raises OnRestoreQuery with the stored text and a new-tab flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsanix.Core.Business;
using Jalsanix.Core.UI.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLPro.Core.Business;
using System.Windows.Input;
using Jalsanix.Core;
using SQLPro.Core.Helpers;

namespace SQLPro.Core.History
{
    public partial class QueryHistoryWindow
    {
        /// <summary>
        /// Zero-based position of the shown entry in Queries; reset to 0 whenever the list is
        /// reloaded or filtered.
        /// </summary>
        private int QueryIndex = 0;
        /// <summary>
        /// Count captured by Init_data; navigation handlers compare QueryIndex against this rather
        /// than against Queries.Count.
        /// </summary>
        private int QueryCount = 0;
        /// <summary>
        /// Complete history for the current connection, or null when the helper returned nothing or
        /// an empty sequence.
        /// </summary>
        private IList<SQLProQueryHistoryEntry> AllQueriesForDBC { get; set; }
        /// <summary>
        /// List being browsed: either the same instance as AllQueriesForDBC or a filtered list
        /// built by UpdateSearchEntries.
        /// </summary>
        private IList<SQLProQueryHistoryEntry> Queries { get; set; }

        private SQLProDBC dbc = null;
        public event RestoreQueryDelegate OnRestoreQuery = null;

        public QueryHistoryWindow()
        {
            InitializeComponent();
        }

        public SQLProDBC DBC
        {
            get => dbc;
            // Assigning null only stores it; a non-null connection reconfigures the editor and
            // reloads history, resetting the view to the first entry.
            set
            {
                dbc = value;

                if (dbc != null)
                {
                    QueryTextEditor.SetHighlighter(value.HighlighterName);

                    var autocompleteHelper = value.AutocompleteHelper();
                    autocompleteHelper.OnAutocompleteLoaded += AutocompleteHelper_onAutocompleteLoaded;
                    autocompleteHelper.BeginLoadingAutocomplete();

                    // Keywords are pushed at once with whatever the helper already holds; the
                    // loaded event pushes them again when loading finishes.
                    QueryTextEditor.SetAutocompleteKeywords(autocompleteHelper.AllKeywords(), autocompleteHelper.AllFunctions(), autocompleteHelper.AllSchemas(), autocompleteHelper.AllTables(), autocompleteHelper.AllColumns(), autocompleteHelper.AllFavorites());

                    var results = SQLProQueryHistoryHelper.Instance.QueryHistoryForConnection(dbc);
                    // An empty result is normalised to null, so later checks treat both cases as
                    // no history.
                    if (null == results || results.Count() == 0)
                    {
                        AllQueriesForDBC = null;
                    }
                    else
                    {
                        AllQueriesForDBC = results.ToList();
                    }

                    this.Queries = AllQueriesForDBC;
                    this.QueryIndex = 0;
                    this.UpdateButtons();
                    this.ShowQuery();
                }
            }
        }

        private void AutocompleteHelper_onAutocompleteLoaded(SQLProAutocompleteHelper autocompleteHelper)
        {
            // Unsubscribes first, so each subscription made by the DBC setter runs this handler
            // once.
            autocompleteHelper.OnAutocompleteLoaded -= AutocompleteHelper_onAutocompleteLoaded;
            QueryTextEditor.SetAutocompleteKeywords(autocompleteHelper.AllKeywords(), autocompleteHelper.AllFunctions(), autocompleteHelper.AllSchemas(), autocompleteHelper.AllTables(), autocompleteHelper.AllColumns(), autocompleteHelper.AllFavorites());
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SearchTextbox.Focus();

            // Init_data computes QueryCount from whatever Queries holds at load time and then
            // redraws.
            this.Init_data();
        }

        private ICommand replaceAllCommand = null;
        public ICommand ReplaceAllCommand
        {
            get
            {
                // Created on first access and cached; restores the current query without
                // requesting a new tab.
                return replaceAllCommand ?? (replaceAllCommand = new Jalsanix.Core.Commands.RelayCommand(() =>
                {
                    this.RestoreCurrentQuery();
                }));
            }
        }

        private ICommand restoreInNewTabCommand = null;
        public ICommand RestoreInNewTabCommand
        {
            get
            {
                // Same lazy caching as ReplaceAllCommand, but restores into a new tab.
                return restoreInNewTabCommand ?? (restoreInNewTabCommand = new Jalsanix.Core.Commands.RelayCommand(() =>
                {
                    this.RestoreCurrentQuery(true);
                }));
            }
        }

        /// <summary>
        /// Enables buttons by position: with 3 entries, index 0 disables First and Previous, index
        /// 2 disables Next and Last, and index 1 enables all four. A null or empty list disables
        /// everything.
        /// </summary>
        private void UpdateButtons()
        {
            if (this.Queries == null || this.Queries.Count == 0)
            {
                this.FirstQueryButton.IsEnabled = false;
                this.PreviousQueryButton.IsEnabled = false;
                this.NextQueryButton.IsEnabled = false;
                this.LastQueryButton.IsEnabled = false;
                return;
            }

            this.FirstQueryButton.IsEnabled = true;
            this.PreviousQueryButton.IsEnabled = true;
            this.NextQueryButton.IsEnabled = true;
            this.LastQueryButton.IsEnabled = true;

            if (this.QueryIndex == 0)
            {
                this.FirstQueryButton.IsEnabled = false;
                this.PreviousQueryButton.IsEnabled = false;
            }

            if (this.Queries.Count == 0 || this.Queries.Count - 1 <= this.QueryIndex)
            {
                this.NextQueryButton.IsEnabled = false;
                this.LastQueryButton.IsEnabled = false;
            }

        }

        private void ShowQuery()
        {
            // Separates "no history at all", where the search box is disabled, from a filter that
            // matched nothing, where it stays enabled so the filter can be changed.
            if (this.AllQueriesForDBC == null || this.AllQueriesForDBC.Count == 0 || this.Queries == null || this.Queries.Count == 0)
            {
                this.QueryIndexLabel.Content = "No history for this connection.";
                this.QueryTextEditor.Text = "";
                if (this.AllQueriesForDBC == null || this.AllQueriesForDBC.Count == 0)
                {
                    this.SearchTextbox.IsEnabled = false;
                }
                else
                {
                    this.SearchTextbox.IsEnabled = true;
                }
            }
            else
            {
                this.SearchTextbox.IsEnabled = true;

                // One-based display: QueryIndex 1 with QueryCount 5 gives "Query 2 of 5."
                this.QueryIndexLabel.Content = "Query " + (QueryIndex + 1) + " of " + QueryCount + ".";

                var query = this.Queries[QueryIndex];

                var date = query.When.ToLocalTime();
                // The header shows the stored UTC time converted to local time;
                // RestoreCurrentQuery sends query.Query, so the header is not part of what gets
                // restored.
                this.QueryTextEditor.Text = $"/* Query executed on {date.ToLongDateString()} at {date.ToLongTimeString()} */\r\n{query.Query}";
            }
        }

        private void Init_data()
        {
            // Must run after Queries changes, because QueryCount is recomputed only here and
            // ShowQuery's label uses it.
            this.QueryIndex = 0;

            if (this.Queries == null)
            {
                this.QueryCount = 0;
            }
            else
            {
                this.QueryCount = this.Queries.Count;
            }

            this.ShowQuery();
            this.UpdateButtons();
        }

        private void UpdateSearchEntries(string filter = "")
        {
            if (this.DBC == null)
            {
                return;
            }

            // An empty filter restores the full list without rereading the file.
            if (string.IsNullOrEmpty(filter))
            {
                this.Queries = this.AllQueriesForDBC;
                return;
            }

            var filteredQueries = new List<SQLProQueryHistoryEntry>();
            // A non-empty filter rereads history through the helper instead of filtering
            // AllQueriesForDBC; the as-cast falls back to an empty list when the result is null or
            // not a List.
            var allQueries = (SQLProQueryHistoryHelper.Instance.QueryHistoryForConnection(dbc) as List<SQLProQueryHistoryEntry>) ?? new List<SQLProQueryHistoryEntry>();
            foreach(var query in allQueries)
            {
                // string.Contains is ordinal and case-sensitive, so "select" does not match
                // "SELECT".
                if(query.Query.Contains(filter))
                {
                    filteredQueries.Add(query);
                }
            }
            this.Queries = filteredQueries;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            this.HandleKeyUp(sender, e);
        }

        private void SearchTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            this.HandleKeyUp(sender, e);
        }

        private void RestoreCurrentQuery(bool newTab = false)
        {
            if (this.AllQueriesForDBC == null || this.Queries == null || this.Queries.Count == 0)
            {
                return;
            }

            var query = this.Queries[QueryIndex];
            // Sends the stored entry's text rather than the editor contents.
            OnRestoreQuery?.Invoke(query.Query, newTab);
            return;
        }

        private void ClearSearchButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.SearchTextbox.Text = "";
            this.SearchTextbox.Focus();
            // Resets the list and counts explicitly, whether or not the TextChanged handler raised
            // by clearing the box already did so.
            this.UpdateSearchEntries();
            this.Init_data();
            this.UpdateButtons();
        }

        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Ctrl+Return is checked before focus, so pressing it in the search box restores
                // the current query instead of applying the filter.
                if (ModifierKeys.Control == Keyboard.Modifiers)
                {
                    e.Handled = true;
                    this.RestoreCurrentQuery();
                }
                else if (this.SearchTextbox.IsFocused)
                {
                    e.Handled = true;
                    // Filtering happens only on Return; typing alone does not filter.
                    this.UpdateSearchEntries(this.SearchTextbox.Text);
                    this.Init_data();
                }
            }
            else if (e.Key == Key.Right && Keyboard.Modifiers == (ModifierKeys.Control))
            {
                e.Handled = true;

                if (this.QueryIndex >= this.QueryCount - 1)
                {
                    return;
                }

                this.QueryIndex++;
                this.ShowQuery();
                this.UpdateButtons();
            }
            else if (e.Key == Key.Left && Keyboard.Modifiers == (ModifierKeys.Control))
            {
                e.Handled = true;

                if (this.QueryIndex <= 0)
                {
                    return;
                }

                this.QueryIndex--;
                this.ShowQuery();
                this.UpdateButtons();
            }
            else if (e.Key == Key.T && Keyboard.Modifiers == (ModifierKeys.Control))
            {
                e.Handled = true;
                this.RestoreCurrentQuery(true);
            }
        }

        private void QueryText_KeyUp(object sender, KeyEventArgs e)
        {
            this.HandleKeyUp(sender, e);
        }

        private void FirstQueryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.QueryIndex = 0;
            this.ShowQuery();
            this.UpdateButtons();
        }

        private void NextQueryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.QueryIndex >= this.QueryCount - 1)
            {
                return;
            }

            this.QueryIndex++;
            this.ShowQuery();
            this.UpdateButtons();
        }

        private void LastQueryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.QueryIndex = this.QueryCount - 1;
            this.ShowQuery();
            this.UpdateButtons();
        }

        private void PreviousQueryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.QueryIndex <= 0)
            {
                return;
            }

            this.QueryIndex--;
            this.ShowQuery();
            this.UpdateButtons();
        }

        private void SearchTextbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Reacts only when the box becomes empty while a filter is in effect, which is
            // detected by the browsed list differing in size from the full history.
            if (string.IsNullOrEmpty(this.SearchTextbox.Text)
                && null != this.AllQueriesForDBC
                && this.AllQueriesForDBC.Count != this.Queries.Count)
            {
                this.UpdateSearchEntries("");
                this.Init_data();
            }
        }

        private void RestoreButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.RestoreCurrentQuery();
        }
    }
}
