/*
 * Code-behind for the dialog that creates or edits an MSSQLDatabaseConnectionDetails. The XAML
 * grid binds alias, server, login, remember-password, port and database directly to
 * ConnectionDetails, while this class handles the authentication type, the password box and the
 * SSH tunnel. Text, password and authentication changes all go through UpdateCanSave, which
 * enables Save only when CanSave holds. The window's keyboard handlers save on Return once CanSave
 * passes, and select a field's text when it is reached with Tab. The tunnel is edited on a
 * separate SSHTunnelModel property and reaches the details only in SaveAndClose, together with
 * DialogResult = true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SQLPro.Core;
using Jalsanix.Core;
using SQLPro.Core.UI;
using System.ComponentModel;
using SQLPro.Core.Business;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.MSSQLCore.Business;
using SQLPro.Core.Chilkat;

namespace SQLPro.MSSQLCore.UI
{
    /// <summary>
    /// Interaction logic for MSSQLConnectionWindowController.xaml
    /// </summary>
    public partial class MSSQLConnectionWindowController
        : SQLProEditConnectionWindow, INotifyPropertyChanged
    {
        #region Variables
        private MSSQLDatabaseConnectionDetails connectionDetails;
        /// <summary>
        /// Exposes the edited details to the base window under its SQLProDBC type; it is the same
        /// object as ConnectionDetails.
        /// </summary>
        public override SQLPro.Core.Business.SQLProDBC dbc
        {
            get { return this.connectionDetails; }
        }
        /// <summary>
        /// Set only by Close; OnKeyUp checks it so that key events arriving after the window has
        /// closed do nothing.
        /// </summary>
        private bool hasClosed = false;

        public MSSQLDatabaseConnectionDetails ConnectionDetails
        {
            get
            {
                return this.connectionDetails;
            }

            // The XAML grid's DataContext is bound to this property through ElementName=_this, so
            // the change notification makes every field rebind to the new object.
            set
            {
                this.connectionDetails = value;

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
        /// Working copy of the tunnel settings for this dialog, filled in OnSourceInitialized and
        /// replaced or cleared by the SSH tunnel dialog. connectionDetails.SSHTunnelModel is
        /// assigned from it only in SaveAndClose.
        /// </summary>
        private HSSSHTunnelModel SSHTunnelModel { get; set; }

        #endregion
        #region Constructors

        public MSSQLConnectionWindowController() : this(null)
        {

        }

        /// <summary>
        /// The field is assigned before InitializeComponent so the DataContext binding finds the
        /// details when the tree is built. With no details passed, a new object is created with
        /// RememberPassword already true.
        /// </summary>
        public MSSQLConnectionWindowController(MSSQLDatabaseConnectionDetails connectionDetails = null)
        {
            this.connectionDetails = connectionDetails == null ?
                new MSSQLDatabaseConnectionDetails() { RememberPassword = true } :
                connectionDetails;

            InitializeComponent();

            this.PasswordTextBox.Password = this.connectionDetails.Password ?? string.Empty;

            this.AddHandler(UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus));
            this.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(OnKeyUp));

            this.Title = !String.IsNullOrEmpty(this.connectionDetails.ConnectionId) ?
                "Edit Connection" : "New Connection";

            // Set the focus on the server as that is the required entry 
            this.ServerTextBox.Focus();
            this.ServerTextBox.SelectAll();
        }
        #endregion

        /// <summary>
        /// Runs after InitializeComponent, so IsInitialized is true here and setting SelectedIndex
        /// fires AuthenticationComboBox_SelectionChanged, which enables or disables the login
        /// fields to match the stored type.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Set the SSH Tunnel Model
            if (null != connectionDetails.SSHTunnelModel)
            {
                this.SSHTunnelModel = connectionDetails.SSHTunnelModel.Clone();
            }

            // The combo box items are in enum order: index 0 is SQL Server Authentication
            // (SQLAuthentication) and index 1 is Windows Authentication. CanSave and the
            // selection handler cast the index back the same way.
            AuthenticationComboBox.SelectedIndex = (int)this.connectionDetails.AuthenticationType;
        }

        /// <summary>
        /// Hides Window.Close rather than overriding it, so only calls made through this class's
        /// type set hasClosed. Both Cancel and SaveAndClose use it.
        /// </summary>
        public void Close()
        {
            this.hasClosed = true;
            base.Close();
        }

        /// <summary>
        /// Return saves only while the window is visible and CanSave passes. Marking the event
        /// handled keeps the key from reaching other handlers.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (hasClosed)
            {
                return;
            }

            if (this.IsVisible == true && e.Key == Key.Return && this.CanSave())
            {
                HSLogHelper.LogInfo("MSSQLConnectionWindowController onKeyUp (enter)");
                this.SaveAndClose();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only when Tab is held down, so focus set by a mouse click keeps the caret where the
        /// user clicked. A disabled password box or a read-only text box is left unselected.
        /// </summary>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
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
        /// Reads the controls' current text rather than the bound details. The server is always
        /// required, and a login is also required under SQL Server Authentication; a password is
        /// never required.
        /// </summary>
        private bool CanSave()
        {
            if (String.IsNullOrEmpty(this.ServerTextBox.Text))
            {
                return false;
            }

            // If the authentcation is SQL login; make sure a username is present
            if (
                MSSQLDatabaseAuthenticationType.SQLAuthentication == (MSSQLDatabaseAuthenticationType)AuthenticationComboBox.SelectedIndex &&
                (true == String.IsNullOrEmpty(this.LoginTextBox.Text))
                )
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

        /// <summary>
        /// DialogResult must be set before Close, because the caller reads it from ShowDialog's
        /// return value.
        /// </summary>
        private void SaveAndClose()
        {
            this.DialogResult = true;
            this.connectionDetails.SSHTunnelModel = this.SSHTunnelModel;
            this.Close();
        }

        /// <summary>
        /// The IsInitialized guard is needed because TextChanged can fire while InitializeComponent
        /// is still building the tree, before SaveButton, which comes after the text boxes in the
        /// XAML, has been created.
        /// </summary>
        private void UpdateCanSave()
        {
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
            this.connectionDetails.Password = PasswordTextBox.Password;
            UpdateCanSave();
        }

        /// <summary>
        /// The menu is taken from the window's resources and opened directly below the clicked
        /// button, because a left click does not open a context menu by itself.
        /// </summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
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
            // OK with a tunnel set replaces the working model, and OK with no tunnel clears it to
            // null. Cancel or a null result leaves the working model unchanged.
            bool? response = editSSHTunnelWindowController.ShowDialog();
            if (null != response && true == response)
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

        /// <summary>
        /// During InitializeComponent the handler returns early; OnSourceInitialized triggers it
        /// again later with the stored type.
        /// </summary>
        private void AuthenticationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            this.connectionDetails.AuthenticationType = (MSSQLDatabaseAuthenticationType)AuthenticationComboBox.SelectedIndex;
            // Under Windows Authentication the login, password and remember-password controls are
            // emptied and disabled. Through their bindings, Username becomes empty and
            // RememberPassword becomes false in the details.
            if(this.connectionDetails.AuthenticationType == MSSQLDatabaseAuthenticationType.WindowsAuthentication)
            {
                PasswordTextBox.Clear();
                LoginTextBox.Clear();
                RememberPasswordCheckBox.IsChecked = false;
                PasswordTextBox.IsEnabled = false;
                LoginTextBox.IsEnabled = false;
                RememberPasswordCheckBox.IsEnabled = false;
            }
            else
            {
                PasswordTextBox.IsEnabled = true;
                LoginTextBox.IsEnabled = true;
                RememberPasswordCheckBox.IsEnabled = true;
            }

            UpdateCanSave();
        }
    }
}
