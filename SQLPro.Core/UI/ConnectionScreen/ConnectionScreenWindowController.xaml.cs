using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalsanix.Core;
using Jalsanix.Core.Extensions;
using Jalsanix.Core.License;
using Jalsanix.Core.Threading;
using Jalsanix.Core.UI.Controls;
using Jalsanix.Core.UI.Dialogs;
using Jalsanix.UWP;
using SQLPro.Core.Business;
using SQLPro.Core.Chilkat;
using SQLPro.Core.Preferences;

namespace SQLPro.Core.UI.ConnectionScreen
{
    /// <summary>
    /// Interaction logic for ConnectionScreenWindowController.xaml
    /// </summary>
    public partial class SQLProConnectionScreenWindowController : HSCustomWindow, INotifyPropertyChanged, HSChilkatSSHTunnelHelperDelegate
    {
        /// <summary>
        /// Registers connections to display on the window.
        /// </summary>
        /// <param name="connectionsToRegister"></param>
        public static void RegisterConnections(List<SQLProConnectionRegistrationObject> connectionsToRegister)
        {
            // The list is stored as given, null entries included; the constructor later turns
            // those nulls into menu separators, and model building skips them.
            registeredConnectionObjects = connectionsToRegister;

            foreach (var connectionToRegister in connectionsToRegister)
            {
                // Null entries and kinds without a sample helper are skipped. Every other helper
                // is asked to begin searching on each call to RegisterConnections.
                if (null == connectionToRegister || null == connectionToRegister.SampleHelper)
                {
                    continue;
                }

                connectionToRegister.SampleHelper.BeginSearchingForSampleDatabases();
            }
        }

        /// <summary>
        /// The modal progress window for the current connect attempt; it is replaced on each
        /// attempt and is also the owner of the SSH fingerprint prompt.
        /// </summary>
        SQLProConnectingWindowController connectingWindow = null;

        /// <summary>
        /// Actively testing if the port is open - during the ping explicitly.
        /// </summary>
        private SQLProConnectionPortTester connectionPortTester = new SQLProConnectionPortTester();

        /// <summary>
        /// Static, so every instance of the window shares the registrations set by
        /// RegisterConnections.
        /// </summary>
        static List<SQLProConnectionRegistrationObject> registeredConnectionObjects;

        /// <summary>
        /// The database kinds registered, as RegisterConnections received them (null entries are
        /// menu separators).
        /// </summary>
        public static IEnumerable<SQLProConnectionRegistrationObject> RegisteredConnections
        {
            // When nothing has been registered, an empty list is returned so callers can enumerate
            // without a null check.
            get { return registeredConnectionObjects ?? new List<SQLProConnectionRegistrationObject>(); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Typed as object because the list holds section header strings, a null placeholder and
        /// connection models side by side.
        /// </summary>
        private ObservableCollection<object> connectionModels;
        /// <summary>
        /// True only while the offers dialog is open, so a second connect request in that time,
        /// such as a double click, returns early instead of opening another dialog.
        /// </summary>
        bool waitingForPurchase = false;

        public SQLProConnectionScreenWindowController()
        {
            // The handler is attached before the first UpdateConnectionModels call hands models to
            // the port tester.
            connectionPortTester.OnRecentConnectionChanged += ConnectionPortTester_OnRecentConnectionChanged;
            ConnectionModels = new ObservableCollection<object>();
            UpdateConnectionModels();

            // The collection already exists and is filled before InitializeComponent loads the
            // XAML.
            InitializeComponent();

            var connectionListAsList = SQLProPreferences.Instance.ConnectionListAsList;
            (connectionListAsList ? RadioButtonListAsList : RadioButtonListAsGrid).IsChecked = true;
            // Removes any items declared in XAML, so the menu holds only the registered kinds, in
            // registration order.
            NewConnectionContextMenu.Items.Clear();

            foreach (SQLProConnectionRegistrationObject registrationObject in registeredConnectionObjects)
            {
                if (null == registrationObject)
                {
                    NewConnectionContextMenu.Items.Add(new Separator());
                    continue;
                }

                MenuItem menuItem = new MenuItem { Header = registrationObject.Title };
                // The lambda captures this iteration's registrationObject, so each menu item opens
                // the editor for its own kind and stores the result through that kind's
                // recent-connection helper.
                menuItem.Click += (sender, e) =>
                {
                    HSLogHelper.LogInfo("Going to display connection window");
                    var connectionWindow = registrationObject.CreateNewConnectionWindow();
                    connectionWindow.Owner = this;

                    // On OK, the new DBC is stored, the list is rebuilt from scratch and the new
                    // entry is reselected by its ConnectionId, since the rebuild creates fresh
                    // model objects. Focus returns to the list whether the dialog was accepted or
                    // not.
                    if (connectionWindow.ShowDialog() == true)
                    {
                        SQLProDBC thisDBC = connectionWindow.dbc;

                        registrationObject.RecentConnectionHelper.AddNewDBC(thisDBC);
                        UpdateConnectionModels();

                        // Update list
                        SelectItemByConnectionId(thisDBC.ConnectionId);
                    }

                    ConnectionsListBox.Focus();
                };

                NewConnectionContextMenu.Items.Add(menuItem);
            }
            
            // Let's handle clicks on buttons inside list items
            ConnectionsListBox.PreviewMouseLeftButtonDown += (o, e) => {
                // Clicks on a button inside a list item would otherwise reach the button without
                // selecting its row. When both a ListBoxItem and a Button lie above the clicked
                // element, the row is selected first, Click is raised by hand and the press is
                // marked handled. Clicks elsewhere in an item keep normal selection.
                var listBoxItem = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
                var buttonItem = FindAncestor<Button>(e.OriginalSource as DependencyObject);

                if (buttonItem != null && listBoxItem != null)
                {
                    listBoxItem.SetValue(System.Windows.Controls.ListBoxItem.IsSelectedProperty, true);
                    buttonItem.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    e.Handled = true;
                }
            };

            ApplicationPrefereces.Instance.OnApplicationThemeUpdated += OnApplicationThemeUpdated;
            // Applies the current theme once at construction; later theme changes arrive through
            // the subscription above.
            OnApplicationThemeUpdated(null);
        }

        /// <summary>
        /// Notified that the application theme was updated
        /// </summary>
        /// <param name="sender"></param>
        private void OnApplicationThemeUpdated(object sender)
        {
            string editImageString = string.Empty;
            string listImageString = string.Empty;
            string gridImageString = string.Empty;
            SolidColorBrush listSelectedBackground = null;

            // Only the Dark and Light themes set image names and a selection brush here.
            switch (ApplicationPrefereces.Instance.ApplicationTheme)
            {
                case Jalsanix.Core.ApplicationTheme.Dark:
                    editImageString = "ConnectionWindowEditDark-32.png";
                    listImageString = "ConnectionWindowListListDark.png";
                    gridImageString = "ConnectionWindowListGridDark.png";
                    listSelectedBackground = new SolidColorBrush(Color.FromArgb(200, 100, 100, 100));
                    break;
                case Jalsanix.Core.ApplicationTheme.Light:
                    editImageString = "ConnectionWindowEditLight-32.png";
                    listImageString = "ConnectionWindowListListLight.png";
                    gridImageString = "ConnectionWindowListGridLight.png";
                    listSelectedBackground = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
                    break;
            }
            
            // Every call replaces the same four window resources by key, so a theme change swaps
            // the edit, list and grid images and the selected-row brush.
            this.Resources["EditConnectionImage"] = new System.Windows.Media.Imaging.BitmapImage(Jalsanix.Core.Helpers.ResourceHelper.UriForResourceNamed(editImageString));
            this.Resources["ConnectionWindowListImage"] = new System.Windows.Media.Imaging.BitmapImage(Jalsanix.Core.Helpers.ResourceHelper.UriForResourceNamed(listImageString));
            this.Resources["ConnectionWindowGridImage"] = new System.Windows.Media.Imaging.BitmapImage(Jalsanix.Core.Helpers.ResourceHelper.UriForResourceNamed(gridImageString));
            this.Resources["ListSelectedBackgroundBrush"] = listSelectedBackground;
        }

        /// <summary>
        /// Updates the connections available.
        /// </summary>
        private void UpdateConnectionModels()
        {
            // Each call rebuilds the list from scratch. Example: kind A with two saved connections
            // and kind B with one saved connection and three samples gives ["My connections", A1,
            // A2, B1, "Sample connections", S1, S2, S3]. With no saved connections the list starts
            // with a single null instead of the first header.
            this.ConnectionModels.Clear();
            var recentConnectionArray = new List<SQLProConnectionModel>();

            foreach (SQLProConnectionRegistrationObject registrationObject in registeredConnectionObjects)
            {
                if (null == registrationObject)
                {
                    continue;
                }

                registrationObject.RecentConnectionHelper.DBCs();

                // Get recent connections from registered object (Bug: #508)
                foreach (SQLProDBC thisDBC in registrationObject.RecentConnectionHelper.DBCs().AsNotNull())
                {
                    // Saved models keep their kind's recent-connection helper, which Edit and
                    // Remove need in order to reach the stored DBC.
                    var connectionModel = new SQLProConnectionModel(thisDBC, registrationObject.RecentConnectionHelper) { IsSampleConnection = false };

                    recentConnectionArray.Add(connectionModel);
                }
            }
            
            // If we found recent connections, put them in the list
            if (recentConnectionArray.Count != 0)
            {
                this.ConnectionModels.Add("My connections");
                foreach (SQLProConnectionModel thisConnectionModel in recentConnectionArray)
                {
                    this.ConnectionModels.Add(thisConnectionModel);
                }
            }
            else
            {
                // The null entry is the placeholder that TemplateSelector renders with the
                // add-connection header cell.
                this.connectionModels.Add(null);
            }

            // Add sample connections
            // Let's figure out if we have a sample helper or not
            var sampleHelperFound = false;
            // The "Sample connections" header depends only on some kind having a sample helper, so
            // it appears even when no sample databases have been found yet.
            foreach (SQLProConnectionRegistrationObject connectionRegistrationObject in registeredConnectionObjects)
            {
                if(null == connectionRegistrationObject || null == connectionRegistrationObject.SampleHelper)
                {
                    continue;
                }

                sampleHelperFound = true;
                break;
            }

            if (sampleHelperFound)
            {
                this.ConnectionModels.Add("Sample connections");
            }

            foreach (SQLProConnectionRegistrationObject connectionRegistrationObject in registeredConnectionObjects)
            {
                if (null == connectionRegistrationObject || null == connectionRegistrationObject.SampleHelper)
                {
                    continue;
                }

                foreach (SQLProSampleDatabaseModel sampleModel in connectionRegistrationObject.SampleHelper.SampleDatabases)
                {
                    // Sample models get no connection helper; Edit and Remove stop on that null,
                    // and the selection handler disables their toolbar buttons.
                    var connectionModel = new SQLProConnectionModel(sampleModel.dbc, null) { IsSampleConnection = true };
                    this.ConnectionModels.Add(connectionModel);
                }
            }

            // Retest ports
            this.connectionPortTester.AddConnections(this.ConnectionModels.OfType<SQLProConnectionModel>());
        }

        /// <summary>
        /// Helper for finding ancestor of certain type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(DependencyObject obj) where T : DependencyObject
        {
            // Starts at obj itself and walks visual parents, returning the first element of type
            // T. Returns null when obj is null, when the root is passed, or when GetParent throws,
            // as WPF does for an element that is not a Visual, such as a text element inside a
            // TextBlock.
            while (obj != null)
            {
                T o = obj as T;

                if (o != null)
                    return o;
                try
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                catch (Exception e)
                {
                    HSLogHelper.LogError("Failed to call GetParent", e);
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Notified that something has changed with our SQLProRecentConnection
        /// </summary>
        /// <param name="recentConnection"></param>
        private void ConnectionPortTester_OnRecentConnectionChanged(SQLProConnectionModel updatedConnectionModel, string ipAddres, bool success, uint port, string errorMessage)
        {
            // The models are copied out first and matched by ConnectionId rather than by
            // reference, because the list may have been rebuilt since the tester received the
            // model, leaving it with an older object.
            SQLProConnectionModel recentConnection = null;
            var connectionModelArray = new List<SQLProConnectionModel>();
            
            foreach (var thisModel in this.ConnectionModels.OfType<SQLProConnectionModel>())
            {
                connectionModelArray.Add(thisModel);
            }

            // Search through and locate our model - we need to check based off of connection model id
            // since our data we received back from the other thread might be outdated.
            foreach (var thisModel in connectionModelArray)
            {
                // A missing id on either side stops in the debugger when one is attached;
                // otherwise that model is simply passed over.
                if (string.IsNullOrEmpty(updatedConnectionModel.ConnectionId) || string.IsNullOrEmpty(thisModel.ConnectionId))
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
                else if (thisModel.ConnectionId.Equals(updatedConnectionModel.ConnectionId))
                {
                    this.UpdateConnectionModel(thisModel, ipAddres, success, port, errorMessage);
                    recentConnection = thisModel;
                    break;
                }
            }

            // A result for a model that is no longer in the list is dropped without refreshing.
            if (null != recentConnection)
            {
                // Just refresh our list
                ConnectionsListBox.Items.Refresh();
            }
        }

        /// <summary>
        /// Updates our connection model given the success and error message
        /// </summary>
        /// <param name="connectionModel"></param>
        /// <param name="success"></param>
        /// <param name="errorMessage"></param>
        private void UpdateConnectionModel(SQLProConnectionModel connectionModel, string ipAddress, bool pingSuccess, uint port, string pingErrorMessage)
        {
            // Host resolution errors are cut to their fixed prefix, so "Failed to resolve host"
            // followed by any detail is stored as just "Failed to resolve host".
            if (!string.IsNullOrEmpty(pingErrorMessage) && pingErrorMessage.StartsWith("Failed to resolve host"))
            {
                pingErrorMessage = "Failed to resolve host";
            }

            connectionModel.PortOpen = pingSuccess;
            connectionModel.PingError = pingErrorMessage;
            connectionModel.IpAddress = ipAddress;
            connectionModel.DetectedPort = port;

            // A success sets Success. A failure with no IP address sets ErrorNoIP, and a failure
            // with an address sets ErrorPortTimeout, so the status converter shows a message only
            // for the no-IP case.
            if (true == pingSuccess)
            {
                connectionModel.PingState = SQLProConnectionModelPingState.SQLProConnectionModelPingStateSuccess;
            }
            else if (string.IsNullOrEmpty(ipAddress))
            {
                connectionModel.PingState = SQLProConnectionModelPingState.SQLProConnectionModelPingStateErrorNoIP;
            }
            else if (ipAddress.Length > 0)
            {
                connectionModel.PingState = SQLProConnectionModelPingState.SQLProConnectionModelPingStateErrorPortTimeout;
            }

            return;
        }
       
        #region Implemented Properties
        /// <summary>
        /// Connections
        /// </summary>
        public ObservableCollection<object> ConnectionModels
        {
            get { return connectionModels; }
            set
            {
                // Replacing the collection raises the change notification; UpdateConnectionModels
                // edits it in place, and the ObservableCollection reports those edits itself.
                connectionModels = value;
                this.NotifiyPropertyChanged("ConnectionModels");
            }
        }
        #endregion

        #region Helpers
        private void NotifiyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region Event handlers
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectToSelectedItem();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            this.HideMinimizeAndMaximizeButtons();
        }

        private void ConnectToSelectedItem()
        {
            // Returns at once while the offers dialog from an earlier request is still open.
            if(waitingForPurchase)
            {
                HSLogHelper.LogWarning("Not attempting connecting. Waiting for purchase initialization to begin.");
                return;
            }

            if (ConnectionsListBox.SelectedItems.Count == 0)
            {
                HSLogHelper.LogWarning("Trying to connect to no item.");
                return;
            }

            var selectedObject = ConnectionsListBox.SelectedItem as SQLProConnectionModel;

            // A Store copy with neither a licence nor a subscription offers its plans first, and
            // connects only once one of them is taken.
            if (HSAppStoreHelper.IsAppStore && !HSLicense.Instance.IsLicenseActive && !HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription)
            {
                // The flag is raised only for as long as the modal offers dialog is open. Closing
                // that dialog without a purchase abandons the connect.
                waitingForPurchase = true;
                var offersWindow = new SQLProIAPOffersWindow(selectedObject.dbc.DatabaseTypeDisplayName) { Owner = this };
                var purchased = offersWindow.ShowDialog() == true;
                waitingForPurchase = false;

                if (!purchased)
                    return;
            }

            // The progress window is bound to the selected model, so it shows that connection's
            // details.
            connectingWindow = new SQLProConnectingWindowController()
            {
                Owner = this,
                DataContext = selectedObject
            };

            string connectionErrorMessage = null;
            // Works on a clone so the values set for this attempt never change the DBC stored with
            // the saved connection.
            SQLProDBC dbc = selectedObject.dbc.Clone();
            dbc.Host = selectedObject.ServerHost;
            dbc.Port = selectedObject.DetectedPort;
            dbc.Username = selectedObject.Username;
            dbc.Password = selectedObject.Password;
            dbc.Database = selectedObject.Database;

            /* Bug: #2691
             * If the server we are trying to connect to - points to a kubernetes proxy. e.g.
             * 127.*.*.*
             * We need to figure out what that host/port is set to in server.properties locally.
             */
            string host = string.Empty;
            string serverHost = selectedObject.ServerHost;
            uint port = 0;
            // The Host and Port just copied from the model are replaced by what
            // GetHostAndPortForServer returns for the model's ServerHost and the port the user
            // entered.
            dbc.GetHostAndPortForServer(ref host, ref port, serverHost, selectedObject.UserSpecifiedPort);
            dbc.Host = host;
            dbc.Port = port;

            BackgroundWorker connectWorker = new BackgroundWorker();
            connectWorker.DoWork += (s, e) =>
            {
                // BeginInvoke posts the modal ShowDialog to the UI thread without waiting for it,
                // so the worker goes on to connect while the progress window is open.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new SendOrPostCallback(a =>
                {
                    this.connectingWindow.ShowDialog();
                }), null);

                // Bug: #2763 - Pass ourselves as host.
                dbc.CreateNewClient().Connect(ref connectionErrorMessage, this);
            };

            connectWorker.RunWorkerCompleted += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new SendOrPostCallback(a =>
                {
                    // Visibility is read before Close. An error box appears only if the progress
                    // window was still visible at that moment, so a failure after the user has
                    // already closed it is not shown.
                    var isVisible = this.connectingWindow.IsVisible;
                    this.connectingWindow.Close();
                    this.Activate();

                    if (!string.IsNullOrEmpty(connectionErrorMessage))
                    {
                        if (isVisible)
                        {
                            MessageBox.Show(this, connectionErrorMessage, "Failed to connect", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        HSLogHelper.LogEvent("Connected", new Dictionary<string, string>
                        {
                            { "DatabaseType", dbc.DatabaseTypeDisplayName }
                        });

                        // On success the clone, with its resolved host and port, becomes
                        // ConnectedDBC, and setting DialogResult to true closes the dialog.
                        connectedDBC = dbc;
                        this.DialogResult = true;
                        this.Close();
                    }
                }), null);
            };

            connectWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks the user whether to trust an SSH host key and blocks the calling thread until the
        /// UI thread has an answer. A stored port of 0 is shown and saved as 22. Yes stores the key
        /// for that host and port through the fingerprint delegate and returns true; No returns
        /// false without storing anything.
        /// </summary>
        public bool RequestAcceptanceOfFingerprintString(HSChilkatSSHTunnelHelper sshTunnelHelper, string fingerprintString)
        {
            string sshHost = sshTunnelHelper.TunnelModel.SSHHostName;
            int sshPort = sshTunnelHelper.TunnelModel.SSHPort;

            if(sshPort == 0)
            {
                sshPort = 22;
            }
            
            string informationString = string.Format("Would you like to trust SSH Server {0} on port {1} with fingerprint {2}?", sshHost, sshPort.ToString(), fingerprintString);
            
            // The semaphore starts at zero with a maximum of one, so WaitOne blocks until the
            // prompt's callback has set result and called Release.
            Semaphore promptSemaphore = new Semaphore(0, 1);
            bool result = false;

            HSThread.RunOnMainThread(new System.Action(() =>
              {
                  if(MessageBox.Show(this.connectingWindow, informationString, "Trust SSH fingerprint?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                  {
                      HSChilkatSSHTunnelHelper.FingerprintDelegate.SSHTunnelAddKeyForHost(sshTunnelHelper, fingerprintString, sshHost, (uint)sshPort);
                      result = true;
                  }

                  promptSemaphore.Release();
              }));

            promptSemaphore.WaitOne();
            return result;
        }

        public SQLProDBC ConnectedDBC
        {
            // Null until a connect attempt succeeds.
            get { return connectedDBC; }
        }
        private SQLProDBC connectedDBC;

        private void ConnectionsListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The exact type of the innermost visual hit is compared, so the selection is kept
            // only when that visual is a ListBoxItem itself, and any other hit clears it.
            if (VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit.GetType() != typeof(ListBoxItem))
            {
                this.ConnectionsListBox.UnselectAll();
            }
        }

        private void ConnectionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, all four connect, delete and edit buttons are disabled.
            if (ConnectionsListBox.SelectedItems.Count == 0)
            {
                this.ConnectButton.IsEnabled = false;
                this.ToolbarButtonConnect.IsEnabled = false;
                this.ToolbarButtonDelete.IsEnabled = false;
                this.ToolbarButtonEdit.IsEnabled = false;
                return;
            }

            var connectionModel = ConnectionsListBox.SelectedItem as SQLProConnectionModel;

            // A section header or the empty-list note is no connection: nothing stays selected.
            if (null == connectionModel)
            {
                ConnectionsListBox.UnselectAll();
                return;
            }

            this.ConnectButton.IsEnabled = true;
            this.ToolbarButtonConnect.IsEnabled = true;
            // Samples can be connected to, but their delete and edit buttons stay disabled.
            this.ToolbarButtonDelete.IsEnabled = !connectionModel.IsSampleConnection;
            this.ToolbarButtonEdit.IsEnabled = !connectionModel.IsSampleConnection;
        }

        private void ConnectionsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ConnectToSelectedItem();
        }

        private void RemoveConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectionsListBox.SelectedItems.Count == 0)
            {
                HSLogHelper.LogWarning("Remove connection - no item selected. Doing nothing.");
                return;
            }

            var selectedConnection = ConnectionsListBox.SelectedItem as SQLProConnectionModel;
            // Sample entries carry no helper, so removing them is refused here.
            if (null == selectedConnection.ConnectionHelper)
            {
                HSLogHelper.LogWarning("Remove connection - no ConnectionHelper for selected entry. Doing nothing.");
                return;
            }

            // The list is rebuilt after the removal, which leaves nothing selected.
            selectedConnection.ConnectionHelper.RemoveDBCByID(selectedConnection.ConnectionId);
            UpdateConnectionModels();
        }

        private void EditConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectionsListBox.SelectedItems.Count == 0)
            {
                HSLogHelper.LogWarning("Edit connection - no item selected. Doing nothing.");
                return;
            }

            var selectedConnection = ConnectionsListBox.SelectedItem as SQLProConnectionModel;
            if (null == selectedConnection.ConnectionHelper)
            {
                HSLogHelper.LogWarning("Edit connection - no ConnectionHelper for selected entry. Doing nothing.");
                return;
            }

            // The editor is built from the model's DBC. On OK, the edited DBC replaces the stored
            // one through the helper, the list is rebuilt, and the entry is reselected by the id
            // read from the model before the rebuild.
            var connectionWindow = selectedConnection.dbc.CreateConnectionWindow();
            connectionWindow.Owner = this;

            if (connectionWindow.ShowDialog() == true)
            {
                string connectionId = selectedConnection.dbc.ConnectionId;
                selectedConnection.ConnectionHelper.UpdateDBC(connectionWindow.dbc);
                UpdateConnectionModels();

                SelectItemByConnectionId(connectionId);
            }

            ConnectionsListBox.Focus();
        }

        /// <summary>
        /// Helper method to select a model wit ha given connection id
        /// </summary>
        /// <param name="connectionId"></param>
        private void SelectItemByConnectionId(string connectionId)
        {
            // Header strings and the null placeholder fail the type test. The first model with a
            // matching id is selected; if none matches, the selection is left as it was.
            foreach (var model in this.connectionModels)
            {
                // Skip null items, or non sqlpro connection models
                if (false == (model is SQLProConnectionModel) 
                    || false == ((SQLProConnectionModel)model).ConnectionId.Equals(connectionId))
                {
                    continue;
                }

                ConnectionsListBox.SelectedItem = model;
                return;
            }
        }

        private void MenuSupportEmail_Click(object sender, RoutedEventArgs e)
        {
            Jalsanix.UWP.Launcher.LaunchURL(new Uri("mailto:support@vendor.example"));
        }

        private void MenuSupportGithub_Click(object sender, RoutedEventArgs e)
        {
            Jalsanix.UWP.Launcher.LaunchURL(new Uri("https://github.com/example-vendor/SQLPro/issues"));
        }

        private void RadioButtonListAsList_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored until the window is initialized, so a Checked event raised while the XAML is
            // still loading does nothing.
            if (!this.IsInitialized)
            {
                return;
            }

            // The selector is a shared resource, so switching its cell template key here changes
            // every connection cell; Items.Refresh makes the list pick templates again.
            var templateSelector = (TemplateSelector)this.FindResource("ListBoxTemplateSelector");
            templateSelector.SetCellTemplateList();

            // The preference is saved only when it actually changes.
            if (false == SQLProPreferences.Instance.ConnectionListAsList)
            {
                SQLProPreferences.Instance.ConnectionListAsList = true;
                SQLProPreferences.Instance.SaveAndUpdate();
            }

            ConnectionsListBox.Items.Refresh();

        }

        private void RadioButtonListAsGrid_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Mirrors the list handler, switching to the grid cell template and storing false.
            var templateSelector = (TemplateSelector)this.FindResource("ListBoxTemplateSelector");
            templateSelector.SetCellTemplateGrid();

            if (SQLProPreferences.Instance.ConnectionListAsList)
            {
                SQLProPreferences.Instance.ConnectionListAsList = false;
                SQLProPreferences.Instance.SaveAndUpdate();
            }

            ConnectionsListBox.Items.Refresh();
        }
        #endregion
    }

    /// <summary>
    /// Display IP, etc
    /// </summary>
    public class IPDisplayConverter : IValueConverter
    {
        /// <summary>
        /// Returns the model's IpAddress, or an empty string when the address is null or the value
        /// is not a connection model.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value as SQLProConnectionModel != null)
            {
                return string.Format((value as SQLProConnectionModel).IpAddress ?? string.Empty);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter; nothing converts back.
            return null;
        }
    }

    public class ConnectionShouldDisplayStatusErrorMessageConverter : IValueConverter
    {
        /// <summary>
        /// The optional parameter is parsed as a Boolean, and "True" inverts the result. Unknown,
        /// Pinging and ErrorPortTimeout collapse the message, and every other state shows it.
        /// Example: ErrorNoIP gives Visible with no parameter and Collapsed with "True". A value
        /// that is not a connection model is always Collapsed, whatever the parameter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SQLProConnectionModel)
            {
                bool inverse = (null != parameter && Boolean.Parse(parameter.ToString()));

                SQLProConnectionModel thisModel = (SQLProConnectionModel)value;
                switch (thisModel.PingState)
                {
                    case SQLProConnectionModelPingState.SQLProConnectionModelPingStateUnknown:
                    case SQLProConnectionModelPingState.SQLProConnectionModelPingStatePinging:
                    case SQLProConnectionModelPingState.SQLProConnectionModelPingStateErrorPortTimeout:
                        return inverse ? Visibility.Visible : Visibility.Collapsed;
                    default:
                        return inverse ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Determines which display method to use for our list of connections.
    /// </summary>
    public class TemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Resource key of the template used for connection items; the constructor starts it on the
        /// list cell.
        /// </summary>
        string cellTemplate = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public TemplateSelector()
        {
            this.SetCellTemplateList();
        }

        /// <summary>
        /// A null item is the empty-list placeholder and gets the add-connection header cell; a
        /// string is a section header and gets the header cell; any other item gets the template
        /// named by cellTemplate. The templates are found by resource lookup from the item
        /// container.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (null == item)
            {
                return element.FindResource("SQLProAddConnectionConnectionHeaderCell") as DataTemplate;
            }
            else if (element != null && item != null)
            {
                if(item is string)
                {
                    return element.FindResource("SQLProConnectionHeaderCell") as DataTemplate;
                }
                else
                {
                    return element.FindResource(cellTemplate) as DataTemplate;
                }
            }

            return null;
        }

        public void SetCellTemplateList()
        {
            cellTemplate = "SQLProConnectionListCell";
        }

        public void SetCellTemplateGrid()
        {
            cellTemplate = "SQLProConnectionGridCell";
        }
    }

    /// <summary>
    /// Model used to represent a section header in our connection listing
    /// </summary>
    public class SQLProConnectionHeaderModel
    {
        public string HeaderName { get; set; }
    }
}
