/*
 * Asks for the values of a stored procedure's parameters, then runs the procedure in a new query
 * tab, where its results and messages show. The parameters are read from the server with the
 * engine's "List_ParametersForStoredProcedure" query, as the tree lists them; the values go into
 * the EXEC statement as the connection's escaper writes string literals (the server converts them
 * to the parameters' types), an empty value as NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jalsanix.Core;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.Core.Helpers;

namespace SQLPro.Core.UI.ExecuteProcedure
{
    /// <summary>
    /// Interaction logic for SQLProExecuteProcedureWindow.xaml
    /// </summary>
    public partial class SQLProExecuteProcedureWindow : HSCustomWindow
    {
        /// <summary>
        /// Set once in the constructor. ProcedurePath supplies the displayed name, and its first
        /// and last items supply the schema and procedure name.
        /// </summary>
        private readonly SQLProExecuteProcedureModel model;
        /// <summary>
        /// Replaced only on the UI thread after a successful load. ExecuteStatement builds its
        /// arguments from this list, and the Execute button is enabled only once the list is set.
        /// </summary>
        private List<SQLProExecuteProcedureParameter> parameters = new List<SQLProExecuteProcedureParameter>();

        public SQLProExecuteProcedureWindow(SQLProExecuteProcedureModel model)
        {
            InitializeComponent();

            this.model = model;
            // For example, the path [dbo, GetOrders] shows as dbo.GetOrders; this text is
            // unescaped and used only for display.
            this.ProcedureNameTextBlock.Text = string.Join(".", model.ProcedurePath);

            // Loading runs in the background, so the window shows before the parameters arrive.
            this.BeginLoadingParameters();
        }

        private void BeginLoadingParameters()
        {
            var dbc = this.model.DBC;
            // Materialised on the calling thread, so the worker reads a fixed list.
            var procedurePath = this.model.ProcedurePath.ToList();

            Task.Factory.StartNew(() =>
            {
                var loadedParameters = new List<SQLProExecuteProcedureParameter>();
                // Empty means success. It is set either through ref by the pool call or by the
                // catch below.
                string errorMessage = string.Empty;

                try
                {
                    // The block has its own ref queryError, separate from errorMessage; only
                    // errorMessage is checked afterwards.
                    SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string queryError) =>
                    {
                        var query = dbc.QueryLoader.QueryByTitle("List_ParametersForStoredProcedure");
                        // The first path item is taken as the schema and the last as the name, so
                        // a one-item path uses that item for both. Both values are substituted
                        // into the query as plain text.
                        query = query.Replace("{SCHEMA}", procedurePath.First());
                        query = query.Replace("{PROCEDURE_NAME}", procedurePath.Last());

                        DatabaseResultSet resultSet = client.ExecuteQuery(query, ref queryError);
                        // A null result set ends the block with no parameters added.
                        if (null == resultSet)
                            return;

                        using (resultSet)
                        {
                            // Rows are added in the order they arrive. That order becomes the
                            // argument order in the EXEC statement, with column 0 as the name and
                            // column 1 as the type.
                            while (resultSet.Next(ref queryError))
                            {
                                loadedParameters.Add(new SQLProExecuteProcedureParameter()
                                {
                                    Name = resultSet.StringForColumnIndex(0),
                                    Type = resultSet.StringForColumnIndex(1)
                                });
                            }
                        }
                    }, dbc, ref errorMessage, true, false);
                }
                catch (Exception e)
                {
                    HSLogHelper.LogError("Failed to load the procedure's parameters.", e);
                    // An exception is reported through the same status message as a query error.
                    errorMessage = e.Message;
                }

                // The controls may only be touched on the window's thread, so the results are
                // handed back there.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        this.StatusTextBlock.Text = string.Format("Failed to load the parameters: {0}", errorMessage);
                        // On failure the previous list stays, and the Execute button is not
                        // enabled here.
                        return;
                    }

                    this.parameters = loadedParameters;
                    // The grid is bound to these same objects, so edits write Value directly into
                    // the list ExecuteStatement reads.
                    this.ParametersDataGrid.ItemsSource = this.parameters;
                    this.StatusTextBlock.Text = 0 == this.parameters.Count
                        ? "The procedure takes no parameters."
                        : "Leave a value empty to pass NULL.";
                    this.ExecuteButton.IsEnabled = true;
                }));
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The EXEC statement for the procedure with the values given, e.g.
        /// EXEC [dbo].[GetOrders] @CustomerId = '42', @Since = NULL;
        /// </summary>
        private string ExecuteStatement()
        {
            var escaper = this.model.DBC.Escaper;

            // Parameter names are used as the server returned them. A null or empty Value becomes
            // NULL, so Value "" gives @Since = NULL.
            var arguments = this.parameters.Select(p => string.Format("{0} = {1}", p.Name,
                string.IsNullOrEmpty(p.Value) ? "NULL" : escaper.EscapeColumnValue(p.Value, SQLEscaperObjectType.String)));

            var statement = "EXEC " + escaper.EscapeTablePath(this.model.ProcedurePath);
            // With no parameters the statement is just, e.g., EXEC [dbo].[Cleanup]; with no
            // trailing space.
            if (0 != this.parameters.Count)
                statement += " " + string.Join(", ", arguments);

            return statement + ";";
        }

        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            // Commits a cell still in edit, so its text reaches Value before the statement is
            // built.
            this.ParametersDataGrid.CommitEdit(DataGridEditingUnit.Row, true);

            // The statement is fixed at this moment; the tab is titled with the bare procedure
            // name.
            SQLProQueryTabHelper.RequestNewQueryTab(new SQLProStaticQueryLoader(this.ExecuteStatement()),
                this.model.DBC, true, string.Format("Execute {0}", this.model.ProcedurePath.Last()));

            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without opening a query tab.
            this.DialogResult = false;
            this.Close();
        }
    }
}
