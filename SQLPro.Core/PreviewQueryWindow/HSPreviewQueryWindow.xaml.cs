/*
 * Shows a read-only SQL query in a dialog and runs it against a connection when the user accepts.
 * The model-based constructor copies titles and the success callback from a
 * SQLProPreviewQueryModel, sets up highlighting and autocomplete for the connection, and
 * configures the transaction checkbox. It then asks the model's query loader for the text and
 * keeps Accept disabled until the text arrives. Accepting runs the editor's text as a non-query
 * inside a progress dialog. Success closes the window with a true result and calls the callback;
 * failure shows the message and leaves the window open.
 */
using Jalsanix.Core;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SQLPro.Core.PreviewQueryWindow
{
    /// <summary>
    /// Interaction logic for HSPreviewQueryWindow.xaml
    /// </summary>
    public partial class HSPreviewQueryWindow : HSCustomWindow
    {
        /// <summary>
        /// Used by the image constructor. No connection is given here, so DBC stays null and no
        /// highlighter or query loader is set up.
        /// </summary>
        public HSPreviewQueryWindow()
        {
            InitializeComponent();

            this.queryTextEditor.IsReadOnly = true;

            // set the imageguy
            // set default image first
            applicationImage.Source = Application.Current.Resources["AppIcon512x512"] as BitmapImage;
        }

        /// <summary>
        /// Expects a non-null model with a loader, since previewQueryModel is dereferenced without
        /// a check. Its DBC is stored for AcceptButton_Click, which passes it to the connection
        /// pool.
        /// </summary>
        public HSPreviewQueryWindow(SQLProPreviewQueryModel previewQueryModel)
        {
            InitializeComponent();
            this.DBC = previewQueryModel.DBC;

            this.InitializeHighlighter(previewQueryModel.DBC);

            this.queryTextEditor.IsReadOnly = true;

            // set the imageguy
            // set default image first
            applicationImage.Source = Application.Current.Resources["AppIcon512x512"] as BitmapImage;


            // Set title, description, and accept title

            this.Title = this.QueryTitle = previewQueryModel.Title;
            this.QueryAcceptTitle = previewQueryModel.AcceptTitle;
            this.QueryTitleDescription = previewQueryModel.InformationText;

            this.OnQueryExecutedSuccessfully = previewQueryModel.OnQueryExecutedSuccessfully;

            // DisableTransactions hides and disables the checkbox, DoNotUseTransactions shows it
            // disabled, and UseTransactions shows it enabled. Any other value leaves the checkbox
            // as the markup defines it.
            switch (previewQueryModel.TransactionOption)
            {
                case SQLProPreviewQueryModelTransactionOption.DisableTransactions:
                    this.UseTransactionCheckbox.IsEnabled = false;
                    this.UseTransactionCheckbox.Visibility = Visibility.Hidden;
                    break;
                case SQLProPreviewQueryModelTransactionOption.DoNotUseTransactions:
                    this.UseTransactionCheckbox.IsEnabled = false;
                    this.UseTransactionCheckbox.Visibility = Visibility.Visible;
                    break;
                case SQLProPreviewQueryModelTransactionOption.UseTransactions:
                    this.UseTransactionCheckbox.IsEnabled = true;
                    this.UseTransactionCheckbox.Visibility = Visibility.Visible;
                    break;
            }

            // Accept stays disabled until the loader's success callback runs, so the window cannot
            // run an empty or unloaded query. On failure the error text is placed inside a SQL
            // block comment, and Accept remains off.
            this.AcceptButton.IsEnabled = false;
            previewQueryModel.QueryLoader.BeginLoadingQuery(previewQueryModel.DBC
                , (string loadedQuery) =>
                {
                    this.AcceptButton.IsEnabled = true;
                    queryTextEditor.Text = loadedQuery;
                    queryTextEditor.SelectionStart = 0;
                }, (string failureMessage) =>
                {
                    queryTextEditor.Text = "/* Failed to load query with error:"
                        + "\r\n" + failureMessage
                        + "\r\n*/";
                });

            // Only this constructor hides the Test button; the parameterless one leaves it as the
            // markup defines it.
            this.TestButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With a null connection nothing is set. Otherwise the keyword lists are pushed once from
        /// what the helper already holds, and again when its loading finishes. Subscribing before
        /// BeginLoadingAutocomplete means a load that completes during that call still reaches the
        /// handler.
        /// </summary>
        private void InitializeHighlighter(SQLProDBC dbc)
        {
            if (null != dbc)
            {
                queryTextEditor.SetHighlighter(dbc.HighlighterName);
                SQLProAutocompleteHelper autocompleteHelper = dbc.AutocompleteHelper();

                {
                    autocompleteHelper.OnAutocompleteLoaded += AutocompleteHelper_onAutocompleteLoaded;
                    autocompleteHelper.BeginLoadingAutocomplete();
                }

                // Set autocomplete
                queryTextEditor.SetAutocompleteKeywords(autocompleteHelper.AllKeywords()
                    , autocompleteHelper.AllFunctions()
                    , autocompleteHelper.AllSchemas()
                    , autocompleteHelper.AllTables()
                    , autocompleteHelper.AllColumns()
                    , autocompleteHelper.AllFavorites());
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so one completed load refreshes the editor once, then
        /// replaces the editor's lists with the loaded ones.
        /// </summary>
        private void AutocompleteHelper_onAutocompleteLoaded(SQLProAutocompleteHelper autocompleteHelper)
        {
            autocompleteHelper.OnAutocompleteLoaded -= AutocompleteHelper_onAutocompleteLoaded;
            queryTextEditor.SetAutocompleteKeywords(autocompleteHelper.AllKeywords()
    , autocompleteHelper.AllFunctions()
    , autocompleteHelper.AllSchemas()
    , autocompleteHelper.AllTables()
    , autocompleteHelper.AllColumns()
    , autocompleteHelper.AllFavorites());
        }

        /// <summary>
        /// Runs the parameterless constructor first and then replaces its default icon; a null
        /// image throws instead of keeping the default.
        /// </summary>
        public HSPreviewQueryWindow(BitmapImage image) : this()
        {
            applicationImage.Source = image ?? throw new ArgumentNullException("image");
        }

        public string QueryToExecute
        {
            set
            {
                this.queryTextEditor.Text = value;
            }
        }

        public string QueryTitle
        {
            set
            {
                this.QueryTitleTextBox.Text = value;
            }
        }

        public string QueryTitleDescription
        {
            set
            {
                this.QueryTitleDescriptionTextBox.Text = value;
            }
        }

        public Action OnQueryExecutedSuccessfully
        {
            get;
            set;
        }

        public string QueryAcceptTitle
        {
            set
            {
                this.AcceptButton.Content = value;
                // Measuring with unbounded space makes the button recompute its desired size for
                // the new caption.
                this.AcceptButton.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }
        }

        private SQLProDBC DBC { set; get; }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // The text and checkbox state are read here, before the progress dialog starts, so the
            // work lambda only uses plain values.
            string queryText = queryTextEditor.Text;
            bool useTransactions = UseTransactionCheckbox.IsChecked.Value;

            Exception exception = null;
            Parago.Windows.ProgressDialog.Execute(this
                , "Running query. Please wait."
                , () =>
                {
                    try
                    {
                        SQLProDatabaseConnectionPool.ExecuteQueryBlock clientExecution = (SQLProDatabaseClient client, ref string errorMessage) =>
                        {
                            client.ExecuteNonQuery(queryText, ref errorMessage);
                        };

                        string errorMessage = string.Empty;
                        // Failures come back two ways: a non-empty errorMessage from the pool, or
                        // a thrown exception. Both end up in exception, but only thrown ones are
                        // logged.
                        SQLProDatabaseConnectionPool.ExecuteQuery(clientExecution, this.DBC, ref errorMessage, true);
                        if (false == string.IsNullOrEmpty(errorMessage))
                        {
                            exception = new Exception(errorMessage);
                        }
                    }
                    catch (Exception err)
                    {
                        exception = err;
                        HSLogHelper.LogError(String.Format("Failed to execute query."), err);
                    }
                }
                );

            // DialogResult is set before the callback and Close, so the caller sees a true result.
            if (null == exception)
            {
                this.DialogResult = true;
                this.OnQueryExecutedSuccessfully?.Invoke();
                this.Close();
                return;
            }

            MessageBox.Show(this, exception.Message, String.Format("Failed to run query"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Acts like a successful run without executing anything.
        /// </summary>
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.OnQueryExecutedSuccessfully?.Invoke();
            this.Close();
        }
    }
}
