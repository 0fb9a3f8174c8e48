/*
 * Dialog code-behind for creating or editing a Postgres connection. The constructor takes the
 * given details, or starts new ones, and copies the port and password into their boxes. The Save
 * button is enabled only while CanSave holds, rechecked on every text or password change.
 * SaveAndClose writes the port, password and tunnel model back into the details and closes with
 * DialogResult true. The tunnel model is edited through a separate dialog opened from the Advanced
 * menu and is kept in SSHTunnelModel until saving.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core;
using SQLPro.Core.Chilkat;
using SQLPro.Core.UI;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.PostgresCore.Business;

namespace SQLPro.PostgresCore.UI
{
    /// <summary>
    /// Interaction logic for PostgresConnectionWindowController.xaml
    /// </summary>
    public partial class PostgresConnectionWindowController
        : SQLProEditConnectionWindow, INotifyPropertyChanged
    {
        #region Variables
        private PostgresDatabaseConnectionDetails connectionDetails;

        public override SQLPro.Core.Business.SQLProDBC dbc
        {
            get { return this.connectionDetails; }
        }

        /// <summary>
        /// Set by this type's Close so that OnKeyUp ignores key-up events arriving after the dialog
        /// has closed.
        /// </summary>
        private bool hasClosed = false;

        public PostgresDatabaseConnectionDetails ConnectionDetails
        {
            get
            {
                return this.connectionDetails;
            }

            set
            {
                this.connectionDetails = value;

                // Raises PropertyChanged so that bindings on ConnectionDetails pick up a replaced
                // object; the port and password boxes are not refreshed by this setter.
                this.NotifiyPropertyChanged("ConnectionDetails");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifiyPropertyChanged(string property)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Working tunnel settings. They reach the details only in SaveAndClose, so Cancel leaves
        /// the details' SSHTunnelModel reference as it was.
        /// </summary>
        private HSSSHTunnelModel SSHTunnelModel { get; set; }

        #endregion
        #region Constructors

        public PostgresConnectionWindowController() : this(null)
        {
        }

        public PostgresConnectionWindowController(PostgresDatabaseConnectionDetails connectionDetails = null)
        {
            // With no details given, the dialog edits a new instance that has RememberPassword on.
            this.connectionDetails = connectionDetails == null ?
                new PostgresDatabaseConnectionDetails() { RememberPassword = true } :
                connectionDetails;

            InitializeComponent();

            // Registered on the window itself, these handlers see focus and key-up events raised
            // anywhere inside it.
            this.AddHandler(UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus));
            this.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(OnKeyUp));

            // An existing ConnectionId means saved details are being edited.
            this.Title = !String.IsNullOrEmpty(this.connectionDetails.ConnectionId) ?
                "Edit Connection" : "New Connection";

            // The port and the password are not bound: they are read into and out of the details here.
            this.PortTextBox.Text = 0 == this.connectionDetails.Port ? string.Empty : this.connectionDetails.Port.ToString();
            this.PasswordTextBox.Password = this.connectionDetails.Password ?? string.Empty;

            // Set the focus on the host as that is the required entry
            this.HostTextBox.Focus();
            this.HostTextBox.SelectAll();
        }
        #endregion

        /// <summary>
        /// The SSH dialog is handed the result of Clone, and only SaveAndClose puts it back into
        /// the details. The UpdateCanSave call then sets the Save button for the starting values.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Set the SSH Tunnel Model
            if (null != connectionDetails.SSHTunnelModel)
            {
                this.SSHTunnelModel = connectionDetails.SSHTunnelModel.Clone();
            }

            UpdateCanSave();
        }

        /// <summary>
        /// Hides Window.Close with new, so hasClosed is set only when Close is called through this
        /// type; a call through a Window reference runs the base Close alone.
        /// </summary>
        public new void Close()
        {
            this.hasClosed = true;
            base.Close();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (hasClosed)
            {
                return;
            }

            // Return saves only while the window is visible and the entries pass CanSave;
            // otherwise the key is left unhandled.
            if (this.IsVisible == true && e.Key == Key.Return && this.CanSave())
            {
                HSLogHelper.LogInfo("PostgresConnectionWindowController onKeyUp (enter)");
                this.SaveAndClose();

                e.Handled = true;
            }
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text is selected on focus only when Tab moved the focus, not on mouse clicks.
            if (false == e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                return;
            }

            if (sender is PasswordBox)
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null && passwordBox.IsEnabled == true)
                {
                    passwordBox.SelectAll();
                }
            }
            else if (sender is TextBox)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null && textBox.IsReadOnly == false)
                {
                    textBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// A host and a user are required; the port, when given, must be a number.
        /// </summary>
        private bool CanSave()
        {
            // Checks the boxes' current text, not connectionDetails. An empty port passes and is
            // saved as 0; "5432" passes, while "54a" or "-1" fails.
            if (String.IsNullOrEmpty(this.HostTextBox.Text) || String.IsNullOrEmpty(this.UsernameTextBox.Text))
            {
                return false;
            }

            uint port;
            if (!String.IsNullOrEmpty(this.PortTextBox.Text) && !uint.TryParse(this.PortTextBox.Text, out port))
            {
                return false;
            }

            return true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.SaveAndClose();
        }

        private void SaveAndClose()
        {
            uint port;
            // Empty text fails TryParse and is stored as 0, which the constructor shows again as
            // an empty box.
            this.connectionDetails.Port = uint.TryParse(this.PortTextBox.Text, out port) ? port : 0;
            this.connectionDetails.Password = this.PasswordTextBox.Password;
            // A null tunnel model here clears any tunnel from the details.
            this.connectionDetails.SSHTunnelModel = this.SSHTunnelModel;

            this.DialogResult = true;
            this.Close();
        }

        private void UpdateCanSave()
        {
            // Text change events can fire while the XAML is still loading, before IsInitialized is
            // true; those events are ignored, and OnSourceInitialized sets the state afterwards.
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
            UpdateCanSave();
        }

        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu comes from the window's resources and opens below the Advanced button that
            // was clicked.
            ContextMenu advancedButtonContextMenu = this.FindResource("advancedButtonContextMenu") as ContextMenu;

            advancedButtonContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            advancedButtonContextMenu.PlacementTarget = sender as Button;
            advancedButtonContextMenu.IsOpen = true;
        }

        private void SSHTunnelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SQLProEditSSHTunnelWindowController editSSHTunnelWindowController = new SQLProEditSSHTunnelWindowController();
            editSSHTunnelWindowController.Owner = this;
            editSSHTunnelWindowController.SSHTunnelModel = this.SSHTunnelModel;

            bool? dialogResult = editSSHTunnelWindowController.ShowDialog();
            // Only an OK result changes the tunnel. If IsTunnelModelSet is false, the working
            // model becomes null, which SaveAndClose then stores.
            if (null != dialogResult && true == dialogResult)
            {
                if (true == editSSHTunnelWindowController.IsTunnelModelSet)
                {
                    this.SSHTunnelModel = editSSHTunnelWindowController.SSHTunnelModel;
                }
                else
                {
                    this.SSHTunnelModel = null;
                }
            }
        }
    }
}
