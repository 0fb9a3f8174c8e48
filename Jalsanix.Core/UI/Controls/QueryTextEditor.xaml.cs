/*
 * Wraps an AvalonEdit text editor in a WPF control for editing queries. It adds a background
 * highlight for the current query, schema/table/column/keyword highlighting rules, colours from
 * the current theme, and an autocomplete popup. SetAutocompleteKeywords stores the sorted word
 * lists and passes the names to the four highlighting rule objects, and SetHighlighter puts those
 * same objects into the named definition. RegisterHighlighter must register a name before
 * SetHighlighter can look it up. Typing flows from TextEntered or KeyDown through
 * DisplayCompletionWindowIfRequired to PrepareCompletion, which builds the suggestions and shows
 * or refills the one completionWindow. That field is null whenever no popup is open.
 */
using System.Windows.Controls;

using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;
using System.Xml.Linq;
using System.Linq;
using Jalsanix.Core.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Threading;
using Jalsanix.Core.MacOSCompatibility;
using Jalsanix.Core.Business;
using Color = System.Windows.Media.Color;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// Interaction logic for QueryTextEditor.xaml
    /// </summary>
    public partial class QueryTextEditor : UserControl
    {
        /// <summary>
        /// Paints the range passed to SetCurrentQueryRange on the editor's background layer.
        /// </summary>
        private HSCurrentQueryRenderer currentQueryRenderer;

        /// <summary>
        /// Loaded once by the static constructor and shared by all instances; each one is the icon
        /// for a suggestion category in the popup.
        /// </summary>
        private static ImageSource keywordImage;
        private static ImageSource functionImage;
        private static ImageSource tableImage;
        private static ImageSource columnImage;
        private static ImageSource favoriteImage;

        //Autocompletion
        CompletionWindow completionWindow;
        /// <summary>
        /// Set to true while PrepareCompletion clears and refills the popup list, and back to false
        /// once the refill succeeds.
        /// </summary>
        bool completionWindowIgnoreSelectionChange = false;
        /// <summary>
        /// The lists start empty rather than null, so completion works before
        /// SetAutocompleteKeywords is called. That method replaces them wholesale.
        /// </summary>
        IEnumerable<string> autocompleteKeywords = new List<string>();
        IEnumerable<string> autocompleteSystemFunctions = new List<string>();
        IEnumerable<string> autocompleteTables = new List<string>();
        IEnumerable<string> autocompleteTableColumns = new List<string>();
        /// <summary>
        /// The key is the favorite's name, which is shown and matched against the typed prefix. The
        /// value is the query text inserted when the favorite is chosen.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> autocompleteFavorites = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// These four rule instances live as long as the control. SetAutocompleteKeywords changes
        /// their word lists, and SetHighlighter re-inserts them into whichever definition is
        /// active.
        /// </summary>
        SchemaHighlightingRule schemaHighlightingRule = new SchemaHighlightingRule();
        TableHighlightingRule tableHighlightingRule = new TableHighlightingRule();
        ColumnHighlightingRule columnHighlightingRule = new ColumnHighlightingRule();
        KeywordHighlightingRule keywordHighlightingRule = new KeywordHighlightingRule();
        /// <summary>
        /// Stays empty until SetHighlighter runs. SetAutocompleteKeywords re-applies the
        /// highlighter only when this is set.
        /// </summary>
        private string highlighterName = "";

        /// <summary>
        /// Raised for caret moves as well as selection changes, so one user action can produce two
        /// calls.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        public delegate void SelectionChangedHandler(object sender, EventArgs e);

        public event TextChangedHandler TextChanged;
        public delegate void TextChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Delays the automatic popup after typing. CancelAutocomplete cancels it on any caret
        /// move.
        /// </summary>
        private Jalsanix.Core.Business.DebounceDispatcher autocompleteDebounceTimer = new Jalsanix.Core.Business.DebounceDispatcher();

        public QueryTextEditor()
        {
            InitializeComponent();

            this.currentQueryRenderer = new HSCurrentQueryRenderer(this.avalonTextEditor);
            // The renderer sits on the background layer, which is why SetCurrentQueryRange
            // invalidates KnownLayer.Background to force a repaint.
            this.avalonTextEditor.TextArea.TextView.BackgroundRenderers.Add(currentQueryRenderer);

            this.avalonTextEditor.TextArea.Caret.PositionChanged += Caret_PositionChanged;
            avalonTextEditor.TextArea.SelectionChanged += TextArea_SelectionChanged;
            avalonTextEditor.TextChanged += AvalonTextEditor_TextChanged;

            // Only a shown editor listens, so a closed one is not kept alive by the preferences;
            // textEditor_Loaded applies what changed while it was away.
            Loaded += delegate { ApplicationPrefereces.Instance.OnPreferencesChanged += ApplicationPreferencesChanged; };
            Unloaded += delegate { ApplicationPrefereces.Instance.OnPreferencesChanged -= ApplicationPreferencesChanged; };
        }

        private void ApplicationPreferencesChanged(ApplicationPrefereces sender)
        {
            PreferencesChanged();
        }

        /// <summary>
        /// Loads an XSHD document, collects the text of every Word element into IntellisenseData,
        /// and registers the definition under registerAs with the file extension "." + registerAs.
        /// The caller's list is replaced before loading. If HighlightingLoader.Load throws (it is
        /// outside the try), the caller is left with an empty list and gets the exception. A failed
        /// registration is only logged, and the word list is still filled.
        /// </summary>
        public static void RegisterHighlighter(XDocument doc, string registerAs, ref IList<string> IntellisenseData)
        {
            IntellisenseData = new List<string>();
            IHighlightingDefinition rules = HighlightingLoader.Load(doc.CreateReader(), HighlightingManager.Instance);
            // Matching on LocalName ignores the XSHD namespace. For example, <Word>SELECT</Word>
            // adds "SELECT". Words listed in more than one keyword group are added once per
            // occurrence.
            var words = doc.Descendants().ToList().Where(x => x.Name.LocalName == "Word").ToList();
            for (var i = 0; i < words.Count; i++)
            {
                IntellisenseData.Add(words[i].Value);
            }
            try
            {
                HighlightingManager.Instance.RegisterHighlighting(registerAs, new string[] { "." + registerAs }, rules);
            }
            catch (Exception e)
            {
                HSLogHelper.LogEvent("Error RegisterHighlighting",
                    new Dictionary<string, string>()
                    {
                        { "Message", e.Message },
                        { "ToString", e.ToString() }
                    });
            }
        }

        /// <summary>
        /// Null arguments become empty lists. Each list is sorted case-insensitively, then Distinct
        /// removes exact duplicates only, so "Select" and "SELECT" both stay. The LINQ queries are
        /// deferred, so they are re-run on every enumeration during completion and reflect later
        /// changes to the source collections.
        /// </summary>
        public void SetAutocompleteKeywords(
            IEnumerable<string> _autocompleteKeywords,
            IEnumerable<string> _autocompleteSystemFunctions,
            IEnumerable<string> _autocompleteSchemas,
            IEnumerable<string> _autocompleteTables,
            IEnumerable<string> _autocompleteTableColumns,
                IEnumerable<KeyValuePair<string, string>> _autocompleteFavorites
            )
        {
            // Tables and columns are normalised first because the raw lists also go to the
            // highlighting rules below. Schemas are passed through as given, even when null.
            _autocompleteTables = _autocompleteTables ?? new List<string>();
            _autocompleteTableColumns = _autocompleteTableColumns ?? new List<string>();

            this.autocompleteKeywords = (_autocompleteKeywords ?? new List<string>()).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Distinct();
            this.autocompleteSystemFunctions = (_autocompleteSystemFunctions ?? new List<string>()).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Distinct();
            this.autocompleteTables = _autocompleteTables.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Distinct();
            this.autocompleteTableColumns = _autocompleteTableColumns.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Distinct();

            // Intersperse autocomplete favorites ordering by the query name.
            if (_autocompleteFavorites != null)
            {
                this.autocompleteFavorites =
                    _autocompleteFavorites
                        .OrderBy(a => a.Key, StringComparer.OrdinalIgnoreCase);
            }

            schemaHighlightingRule.SetSchemas(_autocompleteSchemas);
            tableHighlightingRule.SetTableNames(_autocompleteTables);
            columnHighlightingRule.SetColumnNames(_autocompleteTableColumns);
            keywordHighlightingRule.SetKeywords(this.autocompleteKeywords);

            // Running SetHighlighter again removes the rule objects and re-adds them, then
            // re-applies theme colours, so the new word lists take effect on the current
            // definition.
            if (false == String.IsNullOrEmpty(this.highlighterName))
            {
                SetHighlighter(this.highlighterName);
            }
        }

        /// <summary>
        /// Pack URIs resolve to images embedded in the Jalsanix.Core assembly. A missing resource
        /// makes this static constructor fail, and then the type cannot be used at all.
        /// </summary>
        static QueryTextEditor()
        {
            keywordImage = new BitmapImage(new Uri("pack://application:,,,/Jalsanix.Core;component/Assets/Images/Autocomplete/Autocomplete-Keyword@2x.png"));
            functionImage = new BitmapImage(new Uri("pack://application:,,,/Jalsanix.Core;component/Assets/Images/Autocomplete/Autocomplete-SystemFunction@2x.png"));
            tableImage = new BitmapImage(new Uri("pack://application:,,,/Jalsanix.Core;component/Assets/Images/Autocomplete/Autocomplete-Table@2x.png"));
            columnImage = new BitmapImage(new Uri("pack://application:,,,/Jalsanix.Core;component/Assets/Images/Autocomplete/Autocomplete-TableColumn@2x.png"));
            favoriteImage = new BitmapImage(new Uri("pack://application:,,,/Jalsanix.Core;component/Assets/Images/Autocomplete/Autocomplete-Favorite@2x.png"));
        }

        /// <summary>
        /// Stops any pending debounced popup and closes an open one. The window's Closed handler
        /// then sets completionWindow back to null.
        /// </summary>
        public void CancelAutocomplete()
        {
            autocompleteDebounceTimer.Cancel();
            completionWindow?.Close();
        }

        /// <summary>
        /// Any caret move, by keyboard or mouse, is forwarded as SelectionChanged and drops pending
        /// or visible completion.
        /// </summary>
        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(sender, e);
            }

            // Normally auto-complete would close on an arrow key here
            // except we are using the caret position changed event which
            // includes the mouse pointer.
            CancelAutocomplete();
        }

        private void AvalonTextEditor_TextChanged(object sender, EventArgs e)
        {
            if(this.TextChanged != null)
            {
                this.TextChanged(sender, e);
            }
        }

        /// <summary>
        /// Invalidating the background layer forces the new query range to be painted right away
        /// rather than on the next unrelated redraw.
        /// </summary>
        public void SetCurrentQueryRange(NSRange currentQueryRange)
        {
            this.currentQueryRenderer.SetQueryRange(currentQueryRange);
            this.avalonTextEditor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
        }

        private void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Wrapping the whole-document replacement in an undo group makes it a single undo step.
        /// </summary>
        public void SetTextWithUndo(String text)
        {
            avalonTextEditor.Document.UndoStack.StartUndoGroup();
            avalonTextEditor.Document.Text = text;
            avalonTextEditor.Document.UndoStack.EndUndoGroup();
        }

        public string Text
        {
            set { this.avalonTextEditor.Text = value; }
            get { return this.avalonTextEditor.Text; }
        }
        public string SelectedText
        {
            get { return this.avalonTextEditor.SelectedText; }
        }

        public int SelectionStart
        {
            get { return this.avalonTextEditor.SelectionStart; }
            set { this.avalonTextEditor.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return this.avalonTextEditor.SelectionLength; }
        }

        /// <summary>
        /// Besides the editor flag, this disables the Paste and Format menu items. Cut is handled
        /// separately each time the context menu is opened by right-click.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this.avalonTextEditor.IsReadOnly; }
            set
            {
                this.avalonTextEditor.IsReadOnly = value;
                this.Structure_PasteMenu.IsEnabled = !value;
                this.FormatQueryMenuItem.IsEnabled = !value;
            }
        }

        public bool WordWrap
        {
            get { return this.avalonTextEditor.WordWrap; }
            set { this.avalonTextEditor.WordWrap = value; }
        }

        /// <summary>
        /// Makes the named registered definition the active one, then ensures it holds exactly this
        /// control's four rule objects. Any existing rule of each custom type is removed before the
        /// new one is added. Without the removals, each call would append another copy to the
        /// definition's main rule set. Any exception from the lookup or the rule swap is logged
        /// rather than thrown.
        /// </summary>
        public void SetHighlighter(string highlighterName)
        {
            try
            {
                this.highlighterName = highlighterName;
                this.avalonTextEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(highlighterName);

                HighlightingRule schemaRule = this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Where(x => x is SchemaHighlightingRule).FirstOrDefault();
                if (schemaRule != null)
                {
                    this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Remove(schemaRule);
                }

                HighlightingRule tableRule = this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Where(x => x is TableHighlightingRule).FirstOrDefault();
                if (tableRule != null)
                {
                    this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Remove(tableRule);
                }

                HighlightingRule columnRule = this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Where(x => x is ColumnHighlightingRule).FirstOrDefault();
                if (columnRule != null)
                {
                    this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Remove(columnRule);
                }

                HighlightingRule keywordRule = this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Where(x => x is KeywordHighlightingRule).FirstOrDefault();
                if (keywordRule != null)
                {
                    this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Remove(keywordRule);
                }

                // The custom rules are appended after the definition's own rules. UpdateTheme then
                // colours them and the named colours for the new definition.
                this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Add(this.columnHighlightingRule);
                this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Add(this.schemaHighlightingRule);
                this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Add(this.tableHighlightingRule);
                this.avalonTextEditor.SyntaxHighlighting.MainRuleSet.Rules.Add(this.keywordHighlightingRule);

                UpdateTheme();
            }
            catch (Exception e)
            {
                HSLogHelper.LogError(String.Format("setHighlighter ({0}) failed.", highlighterName), e);
            }
        }

        /// <summary>
        /// Sends keyboard focus to the inner editor. This hides, not overrides, UIElement.Focus, so
        /// calls through a UIElement reference reach the base method instead.
        /// </summary>
        public bool Focus()
        {
            return this.avalonTextEditor.Focus();
        }

        /// <summary>
        /// Applies preferences that may have changed while the control was unloaded and not
        /// listening. It also attaches the completion key and text handlers and turns off clickable
        /// links in the query text. A failure is logged so the editor still appears.
        /// </summary>
        private void textEditor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PreferencesChanged();

                AddIntellisense();

                avalonTextEditor.Options.EnableEmailHyperlinks = false;
                avalonTextEditor.Options.EnableHyperlinks = false;
            }
            catch (Exception ee)
            {
                HSLogHelper.LogError("Failed to initialize query editor.", ee);
            }
        }

        /// <summary>
        /// Re-reads every editor-related preference. A null Format Query shortcut shows no gesture
        /// text in the menu.
        /// </summary>
        private void PreferencesChanged()
        {
            UpdateTheme();

            this.FormatQueryMenuItem.InputGestureText = ApplicationPrefereces.Instance.FormatQueryKeyboardShortcut == null ? String.Empty
                : ApplicationPrefereces.Instance.FormatQueryKeyboardShortcut.ToString();

            avalonTextEditor.ShowLineNumbers = ApplicationPrefereces.Instance.EnableLineNumbers;
            avalonTextEditor.WordWrap = ApplicationPrefereces.Instance.QueryEditorLineWrap;
            avalonTextEditor.FontSize = ApplicationPrefereces.Instance.QueryEditorFontSize;
            this.EditorContextMenu.FontSize = SystemFonts.MessageFontSize;
        }

        /// <summary>
        /// Title is the text shown, sorted and matched in the popup. CompletionValue is the text
        /// inserted, which may differ in case or be a whole favorite query.
        /// </summary>
        private class SuggestionDetails
        {
            public string Title { get; set; }

            public string CompletionValue { get; set; }

            public ImageSource Image { get; set; }
        }

        private void AddIntellisense()
        {
            avalonTextEditor.TextArea.TextEntering += textEditor_TextArea_TextEntering;
            avalonTextEditor.TextArea.TextEntered += textEditor_TextArea_TextEntered;

            //To filter the options when trying to edit an object or property
            avalonTextEditor.TextArea.KeyDown += TextArea_KeyDown;
            // PreviewKeyDown tunnels, so Backspace closes the popup before the TextArea's own
            // handling of the key.
            avalonTextEditor.TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                completionWindow?.Close();
            }
        }

        //KeyDown is processed before TextEntering/Entered and thus before PreparseCompletion
        private void TextArea_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                if (DisplayCompletionWindowIfRequired())
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                completionWindow?.Close();
            }
        }

        /// <summary>
        /// A '.' opens completion at once, even with no popup visible, starting at the caret with
        /// an empty prefix, so every suggestion is listed. For other single characters: ';' closes
        /// the popup. A letter or digit refills an already open popup immediately. Otherwise, a
        /// letter, digit or whitespace hands the check to the debounce dispatcher with a 1.25 s
        /// delay at ApplicationIdle priority. Any other character just closes the popup.
        /// </summary>
        private void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            if (false == ApplicationPrefereces.Instance.EnableAutoComplete)
            {
                return;
            }

            // If the user enters a '.', we will automatically show completions now.
            // Note that even if we aren't already displayed.
            if (e.Text == ".")
            {
                PrepareCompletion(avalonTextEditor.TextArea.Caret.Offset);
                return;
            }

            // If completion is already handled, ignore it.
            if (e.Handled == true)
            {
                return;
            }

            if (e.Text.Length == 1)
            {
                bool completionWindowAlreadyOpen = completionWindow != null;
                bool completionWindowDisplayed = false;

                char enteredChar = e.Text[0];
                if (enteredChar == ';')
                {
                    completionWindowDisplayed = false;
                }
                else if (completionWindowAlreadyOpen && (Char.IsLetterOrDigit(enteredChar) || '.' == enteredChar))
                {
                    completionWindowDisplayed = DisplayCompletionWindowIfRequired();
                }
                else if (Char.IsLetterOrDigit(enteredChar) || '.' == enteredChar || Char.IsWhiteSpace(enteredChar))
                {
                    // For example, typing "sel" with no popup open schedules a delayed check after
                    // each key. When it runs, it shows the popup or closes any stale one.
                    autocompleteDebounceTimer.Debounce(TimeSpan.FromSeconds(1.25),
                        delegate (Object p)
                        {
                            if (false == DisplayCompletionWindowIfRequired())
                            {
                                completionWindow?.Close();
                            }
                        },
                        null, DispatcherPriority.ApplicationIdle);
                }

                // If we did not stop completion (ie ;) or display, and completion is currently displayed, then close it.
                // This stops blank completions when typing.
                if (false == completionWindowDisplayed)
                {
                    completionWindow?.Close();
                }
            }
        }

        /// <summary>
        /// Offers completion only when the caret is at the end of the text or just before
        /// whitespace. It returns true when PrepareCompletion was called, even if that call found
        /// no matches and closed the window.
        /// </summary>
        private bool DisplayCompletionWindowIfRequired()
        {
            if (false == ApplicationPrefereces.Instance.EnableAutoComplete)
            {
                return false;
            }

            bool displayCompletion = false;

            // Typing space or end of text
            if (avalonTextEditor.TextArea.Caret.Offset == avalonTextEditor.Text.Length)
            {
                displayCompletion = true;
            }
            else
            {
                // Navigating around after last letter/digit/white space handle it if space action
                char nextCharacter = avalonTextEditor.Text[avalonTextEditor.TextArea.Caret.Offset];
                if (nextCharacter == ' ' || nextCharacter == '\t' || nextCharacter == '\r' || nextCharacter == '\n')
                {
                    displayCompletion = true;
                }
            }

            if (displayCompletion)
            {
                string partialKeyword = string.Empty;
                // The prefix runs from just after the last delimiter before the selection start up
                // to the caret. Example: "SELECT na" with the caret at 9 finds the space at index
                // 6, so startOffset is 7, length is 2 and the prefix is "na". For "abc" there is
                // no delimiter, so the search returns -1, startOffset becomes 0 and the prefix is
                // "abc".
                var startOffset = avalonTextEditor.Text.Substring(0, avalonTextEditor.SelectionStart).LastIndexOfAny(" \t\r\n,.;()".ToCharArray());

                if (-1 == startOffset)
                {
                    startOffset = 0;
                }
                else
                {
                    startOffset++;
                }

                var keywordLength = avalonTextEditor.TextArea.Caret.Offset - startOffset;
                partialKeyword = avalonTextEditor.Text.Substring(startOffset, keywordLength);

                PrepareCompletion(startOffset, partialKeyword);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns every favorite whose name starts with the prefix, ignoring case, or all
        /// favorites when the prefix is empty. The inserted value is the stored query, not the
        /// name.
        /// </summary>
        private IEnumerable<SuggestionDetails> ProcessFavoriteEntries(string partialKeyword)
        {
            List<SuggestionDetails> suggestions = new List<SuggestionDetails>();
            if (autocompleteFavorites == null || autocompleteFavorites.Count() == 0)
            {
                return suggestions;
            }

            foreach (KeyValuePair<string, string> kvp in autocompleteFavorites)
            {
                string favoriteName = kvp.Key;
                if (String.IsNullOrEmpty(partialKeyword) || favoriteName.StartsWith(partialKeyword, StringComparison.OrdinalIgnoreCase))
                {
                    // Add it to the list
                    string query = kvp.Value;
                    suggestions.Add(new SuggestionDetails()
                    {
                        Image = QueryTextEditor.favoriteImage,
                        Title = favoriteName,
                        CompletionValue = query
                    });
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Filters by case-insensitive prefix. Title keeps the source casing, while CompletionValue
        /// is converted to caseToUse. Example: "SELECT" with the prefix "se" and lowercase case
        /// gives the title "SELECT" and the inserted text "select".
        /// </summary>
        private IEnumerable<SuggestionDetails> ProcessAutocompleteEntries(IEnumerable<string> suggestionList, ImageSource imageSource, string partialKeyword, AutocompleteKeywordCase caseToUse)
        {
            List<SuggestionDetails> suggestions = new List<SuggestionDetails>();
            if (suggestionList == null || suggestionList.Count() == 0)
            {
                return suggestions;
            }

            foreach (string suggestion in suggestionList)
            {
                if (String.IsNullOrEmpty(partialKeyword) || suggestion.StartsWith(partialKeyword, StringComparison.OrdinalIgnoreCase))
                {
                    string correctCaseSuggestion = suggestion;
                    switch (caseToUse)
                    {
                        case AutocompleteKeywordCase.AutocompleteKeywordCaseLowercase:
                            correctCaseSuggestion = correctCaseSuggestion.ToLower();
                            break;
                        case AutocompleteKeywordCase.AutocompleteKeywordCaseUppercase:
                            correctCaseSuggestion = correctCaseSuggestion.ToUpper();
                            break;
                        case AutocompleteKeywordCase.AutocompleteKeywordCaseLeaveAlone:
                            break;
                    }

                    suggestions.Add(new SuggestionDetails() { Image = imageSource, Title = suggestion, CompletionValue = correctCaseSuggestion });
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Case follows the first typed character: "Se" gives uppercase, while "se" and "1x" give
        /// lowercase, because a digit is not upper. An empty prefix defaults to uppercase. Only
        /// keywords and functions are case-converted; tables, columns and favorites are inserted as
        /// stored.
        /// </summary>
        private void PrepareCompletion(int startOffset, string partialKeyword = "")
        {
            List<SuggestionDetails> suggestions = new List<SuggestionDetails>();

            AutocompleteKeywordCase keywordCase = AutocompleteKeywordCase.AutocompleteKeywordCaseUppercase;
            if (String.IsNullOrEmpty(partialKeyword) == false)
            {
                if (Char.IsUpper(partialKeyword.ToCharArray().First()))
                {
                    keywordCase = AutocompleteKeywordCase.AutocompleteKeywordCaseUppercase;
                }
                else
                {
                    keywordCase = AutocompleteKeywordCase.AutocompleteKeywordCaseLowercase;
                }
            }

            suggestions.AddRange(ProcessAutocompleteEntries(this.autocompleteKeywords, keywordImage, partialKeyword, keywordCase));
            suggestions.AddRange(ProcessAutocompleteEntries(this.autocompleteSystemFunctions, functionImage, partialKeyword, keywordCase));
            suggestions.AddRange(ProcessAutocompleteEntries(this.autocompleteTables, tableImage, partialKeyword, AutocompleteKeywordCase.AutocompleteKeywordCaseLeaveAlone));
            suggestions.AddRange(ProcessAutocompleteEntries(this.autocompleteTableColumns, columnImage, partialKeyword, AutocompleteKeywordCase.AutocompleteKeywordCaseLeaveAlone));
            suggestions.AddRange(ProcessFavoriteEntries(partialKeyword));

            // With no matches, an open popup is closed instead of showing an empty list.
            if (suggestions.Count() == 0)
            {
                completionWindow?.Close();
                return;
            }

            // Merges all categories into one list sorted by title, ignoring case, so keywords,
            // tables and favorites are interleaved.
            suggestions = suggestions.OrderBy(s => s.Title, StringComparer.OrdinalIgnoreCase).ToList();

            // Flag if we need to show the window at the end.
            bool showWindow = false;
            try
            {
                // An existing window is reused and only its items are replaced. Its StartOffset
                // keeps the value from when it was opened, so the startOffset passed to later
                // calls is ignored until the window closes.
                if (completionWindow == null)
                {
                    completionWindow = new CompletionWindow(avalonTextEditor.TextArea);

                    // We filter before we complete.
                    completionWindow.CompletionList.IsFiltering = false;
                    showWindow = true;
                }

                completionWindowIgnoreSelectionChange = true;

                completionWindow.CompletionList.CompletionData.Clear();

                foreach (SuggestionDetails suggestion in suggestions)
                {
                    // Suggestions with an empty title are left out of the list.
                    if (String.IsNullOrEmpty(suggestion.Title) == false)
                    {
                        IntellisenseData completionData = new IntellisenseData(suggestion.Title, suggestion.CompletionValue);
                        completionData.Image = suggestion.Image;

                        completionWindow.CompletionList.CompletionData.Add(completionData);
                    }
                }

                // Preselects the alphabetically first suggestion so Enter or Tab inserts it.
                completionWindow.CompletionList.SelectItem(suggestions.First().Title);
                if (showWindow)
                {
                    completionWindow.StartOffset = startOffset;
                    completionWindow.Show();

                    completionWindow.PreviewTextInput += CompletionWindow_PreviewTextInput;

                    // cleanup business logic
                    completionWindow.Closed +=
                        delegate (object a, EventArgs b)
                        {
                            completionWindow = null;
                        };
                }
                completionWindowIgnoreSelectionChange = false;
            }
            catch (Exception e)
            {
                HSLogHelper.LogWarning("PrepareCompletion failed.", e);
            }
        }

        private void CompletionWindow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void textEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Converts the current theme's System.Drawing colours to WPF brushes for the background
        /// and plain text. Then it applies the editor's font family and size and recolours the
        /// active definition's named colours and the custom rules.
        /// </summary>
        public void UpdateTheme()
        {
            avalonTextEditor.ShowLineNumbers = ApplicationPrefereces.Instance.EnableLineNumbers;
            avalonTextEditor.WordWrap = ApplicationPrefereces.Instance.QueryEditorLineWrap;

            Theme currentThemeDetails = Theme.CurrentTheme;
            System.Drawing.Color theColor = currentThemeDetails.BackgroundColor;
            Color bgColor = System.Windows.Media.Color.FromArgb(theColor.A, theColor.R, theColor.G, theColor.B);

            avalonTextEditor.Background = new SolidColorBrush(bgColor);
            theColor = currentThemeDetails.PlainTextColor;
            Color foregroundColor = System.Windows.Media.Color.FromArgb(theColor.A, theColor.R, theColor.G, theColor.B);
            avalonTextEditor.Foreground = new SolidColorBrush(foregroundColor);

            avalonTextEditor.FontFamily = new System.Windows.Media.FontFamily(currentThemeDetails.Font.FontFamily.Name);
            avalonTextEditor.FontSize = ApplicationPrefereces.Instance.QueryEditorFontSize;

            this.EditorContextMenu.FontSize = SystemFonts.MessageFontSize;

            // With no definition yet, the custom rule colours are not set here. SetHighlighter
            // calls this again once a definition exists.
            if (avalonTextEditor.SyntaxHighlighting == null)
            {
                return;
            }

            // Comments
            foreach (HighlightingColor hC in avalonTextEditor
                .SyntaxHighlighting
                .NamedHighlightingColors.Where(nhc => nhc.Name.Equals("Comment", StringComparison.OrdinalIgnoreCase)))
            {
                hC.Foreground = new CustomizedBrush(currentThemeDetails.CommentColor);
            }

            // Strings
            foreach (HighlightingColor hC in avalonTextEditor
                .SyntaxHighlighting
                .NamedHighlightingColors.Where(nhc => nhc.Name.StartsWith("String", StringComparison.OrdinalIgnoreCase)))
            {
                hC.Foreground = new CustomizedBrush(currentThemeDetails.StringColor);
            }

            // Other plain text
            foreach (HighlightingColor hC in avalonTextEditor
                .SyntaxHighlighting
                .NamedHighlightingColors.Where(nhc => nhc.Name.Equals("Punctuation", StringComparison.OrdinalIgnoreCase)))
            {
                hC.Foreground = new CustomizedBrush(currentThemeDetails.PlainTextColor);
            }

            // Keywords
            foreach (HighlightingColor hC in avalonTextEditor
                .SyntaxHighlighting
                .NamedHighlightingColors.Where(nhc => nhc.Name.Equals("Keywords", StringComparison.OrdinalIgnoreCase)))
            {
                hC.Foreground = new CustomizedBrush(currentThemeDetails.KeywordColor);
            }

            // Numbers
            foreach (HighlightingColor hC in avalonTextEditor
                .SyntaxHighlighting
                .NamedHighlightingColors.Where(nhc => nhc.Name.Equals("NumberLiteral", StringComparison.OrdinalIgnoreCase)))
            {
                hC.Foreground = new CustomizedBrush(currentThemeDetails.NumberColor);
            }

            // These rule objects keep their colour across SetHighlighter calls, so this is where a
            // theme change reaches table, column and keyword names.
            this.tableHighlightingRule.Color.Foreground = new CustomizedBrush(currentThemeDetails.TableNameColor);
            this.columnHighlightingRule.Color.Foreground = new CustomizedBrush(currentThemeDetails.ColumnNameColor);
            this.keywordHighlightingRule.Color.Foreground = new CustomizedBrush(currentThemeDetails.KeywordColor);
        }

        private void MenuItem_StructureCutClick(object sender, RoutedEventArgs e)
        {
            avalonTextEditor.Cut();
        }

        private void MenuItem_StructurePasteClick(object sender, RoutedEventArgs e)
        {
            avalonTextEditor.Paste();
        }

        public delegate void FormatQueryHandler(object sender, EventArgs e);

        public event FormatQueryHandler OnFormatQuery;

        /// <summary>
        /// Only raises OnFormatQuery. The formatting itself is left to the subscriber, and nothing
        /// happens when there is none.
        /// </summary>
        private void MenuItem_FormatQueryClick(object sender, RoutedEventArgs e)
        {
            if (OnFormatQuery != null)
            {
                OnFormatQuery(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Right-click enables Cut and Copy only when text is selected. Cut also stays disabled in
        /// a read-only editor. Paste and Format follow the IsReadOnly setter.
        /// </summary>
        private void textEditor_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (avalonTextEditor.SelectedText == string.Empty)
            {
                this.Structure_CutMenu.IsEnabled = false;
                this.Structure_CopyMenu.IsEnabled = false;
            }
            else
            {
                this.Structure_CutMenu.IsEnabled = true;
                this.Structure_CopyMenu.IsEnabled = true;
            }

            if (this.IsReadOnly)
            {
                this.Structure_CutMenu.IsEnabled = false;
            }
        }
    }
}
