/*
 * Drives the dialog for creating or editing a Snowflake connection. It works on a details object
 * passed in, or on new details with RememberPassword on, and exposes that object with change
 * notification. Save is enabled only while the account and user boxes hold text. The password is
 * copied into the details on each change, while the SSH tunnel settings are kept in a cloned
 * working copy that is written back only by Save. Save and Cancel set DialogResult to true or
 * false before closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SQLPro.Core.Chilkat;
using SQLPro.Core.UI;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.UI
{
    /// <summary>
    /// Interaction logic for SnowflakeConnectionWindowController.xaml
    /// </summary>
    public partial class SnowflakeConnectionWindowController
        : SQLProEditConnectionWindow, INotifyPropertyChanged
    {
        #region Variables
        private SnowflakeDatabaseConnectionDetails connectionDetails;
        /// <summary>
        /// The base window reads the details through this property; it returns the same object as
        /// ConnectionDetails.
        /// </summary>
        public override SQLPro.Core.Business.SQLProDBC dbc
        {
            get { return this.connectionDetails; }
        }

        public SnowflakeDatabaseConnectionDetails ConnectionDetails
        {
            get
            {
                return this.connectionDetails;
            }

            set
            {
                this.connectionDetails = value;

                // Notification is raised on every set, so bindings pick up a replaced details
                // object.
                this.NotifyPropertyChanged("ConnectionDetails");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Working copy of the tunnel settings; it reaches the details only on save.
        /// </summary>
        private HSSSHTunnelModel SSHTunnelModel { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// The parameterless form passes null, which produces fresh details.
        /// </summary>
        public SnowflakeConnectionWindowController() : this(null)
        {

        }

        public SnowflakeConnectionWindowController(SnowflakeDatabaseConnectionDetails connectionDetails = null)
        {
            // A null argument gives new details with RememberPassword on; otherwise the caller's
            // own object is edited, not a copy.
            this.connectionDetails = connectionDetails == null ?
                new SnowflakeDatabaseConnectionDetails() { RememberPassword = true } :
                connectionDetails;

            InitializeComponent();

            // Details without a ConnectionId are treated as a new connection.
            this.Title = String.IsNullOrEmpty(this.connectionDetails.ConnectionId) ?
                "New Connection" : "Edit Connection";

            // The account is the required entry
            this.ServerTextBox.Focus();
            // Selecting the text lets typing replace an account that is already filled in.
            this.ServerTextBox.SelectAll();
        }
        #endregion

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The tunnel model is cloned, so edits in the tunnel dialog do not reach the details
            // unless Save is clicked. With no saved tunnel, the working copy stays null.
            if (null != connectionDetails.SSHTunnelModel)
            {
                this.SSHTunnelModel = connectionDetails.SSHTunnelModel.Clone();
            }

            // The password box does not bind; load the saved password into it.
            this.PasswordTextBox.Password = this.connectionDetails.Password ?? String.Empty;

            // Sets the Save button's state once the saved password has been loaded into its box.
            UpdateCanSave();
        }

        /// <summary>
        /// An account and a user are required; a password is not.
        /// </summary>
        private bool CanSave()
        {
            // Whitespace-only text counts as filled, since only null or empty text is rejected.
            return false == String.IsNullOrEmpty(this.ServerTextBox.Text) &&
                false == String.IsNullOrEmpty(this.LoginTextBox.Text);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // The working tunnel copy replaces the saved one only here; a null copy clears the
            // tunnel.
            this.connectionDetails.SSHTunnelModel = this.SSHTunnelModel;
            this.Close();
        }

        private void UpdateCanSave()
        {
            // Text events can be raised while the window is still being built, before SaveButton
            // is ready to use.
            if (!this.IsInitialized)
            {
                return;
            }

            this.SaveButton.IsEnabled = CanSave();
        }

        private void AnyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCanSave();
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // This is copied into the details on every change, not only on Save, so the change is
            // made whether or not the dialog is later saved.
            this.connectionDetails.Password = this.PasswordTextBox.Password;
            UpdateCanSave();
        }

        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is taken from the window's resources; the cast gives null if the key holds
            // something other than a ContextMenu.
            ContextMenu advancedButtonContextMenu = this.FindResource("advancedButtonContextMenu") as ContextMenu;

            advancedButtonContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            advancedButtonContextMenu.PlacementTarget = sender as Button;
            advancedButtonContextMenu.IsOpen = true;
        }

        private void SSHTunnelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SQLProEditSSHTunnelWindowController editSSHTunnelWindowController = new SQLProEditSSHTunnelWindowController();
            editSSHTunnelWindowController.Owner = this;
            // The dialog receives the working copy, which may be null.
            editSSHTunnelWindowController.SSHTunnelModel = this.SSHTunnelModel;

            bool? response = editSSHTunnelWindowController.ShowDialog();
            if (true == response)
            {
                // Clicking OK in the tunnel dialog without a tunnel set clears the working copy,
                // and a cancelled dialog leaves it unchanged.
                this.SSHTunnelModel = editSSHTunnelWindowController.IsTunnelModelSet ?
                    editSSHTunnelWindowController.SSHTunnelModel : null;
            }
        }
    }
}
