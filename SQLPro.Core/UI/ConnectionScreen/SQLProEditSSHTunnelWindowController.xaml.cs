/*
 * Edits an SSH tunnel model in a dialog and keeps the model and the form's controls in step. When
 * the window's source is initialized, a model is created if none was supplied. The controls are
 * then filled from the model with change handling suppressed. From then on, each text, password or
 * checkbox handler copies all controls back into the model. Saving checks that a host is present
 * whenever any other tunnel field is filled, and records in IsTunnelModelSet whether any field is
 * filled at all.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Chilkat;

namespace SQLPro.Core.UI.ConnectionScreen
{
    /// <summary>
    /// Interaction logic for SQLProEditSSHTunnelWindowController.xaml
    /// </summary>
    public partial class SQLProEditSSHTunnelWindowController : HSCustomWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; nothing happens when no handler is attached.
        /// </summary>
        private void NotifiyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Set only by Save. It is false when host, user, password, key and key password are all
        /// empty, and true otherwise.
        /// </summary>
        public bool IsTunnelModelSet
        {
            get;
            set;
        }

        #region Properties
        private HSSSHTunnelModel sshTunnelModel;
        /// <summary>
        /// The setter does not refill the controls; that only happens in PopulateUIFromModel during
        /// OnSourceInitialized.
        /// </summary>
        public HSSSHTunnelModel SSHTunnelModel
        {
            get
            {
                return sshTunnelModel;
            }
            set
            {
                this.sshTunnelModel = value;
                NotifiyPropertyChanged("SSHTunnelModel");
            }
        }
        #endregion

        #region Constructor methods

        public SQLProEditSSHTunnelWindowController()
        {
            InitializeComponent();
            // Key-up is handled at window level, so Return accepts from whichever control has
            // focus.
            this.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(OnKeyUp));
        }
        #endregion

        #region Event handling methods
        /// <summary>
        /// A model supplied before the window is shown is kept; otherwise a new one defaults to
        /// remembering the password. The Validate button state is set here so it matches the key
        /// loaded from the model.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (this.sshTunnelModel == null)
            {
                this.SSHTunnelModel = new HSSSHTunnelModel()
                {
                    SSHRememberPassword = true,
                };
            }

            // Populate ui from model.
            this.PopulateUIFromModel();

            // Check to see if we can enable the test key button
            this.UpdateValidatePrivateKeyButton();
        }

        /// <summary>
        /// hasClosed makes Close run once, so later calls and key presses arriving after closing
        /// are ignored. This method hides the base Close, so calls made through this type land
        /// here.
        /// </summary>
        bool hasClosed;
        public void Close()
        {
            if (hasClosed)
            {
                return;
            }

            hasClosed = true;
            base.Close();
        }

        /// <summary>
        /// Event occurs when a key is pressed.  We look for the return key to accept alerts.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (hasClosed)
            {
                return;
            }

            // Marking the key handled stops the Return from routing on to other handlers once the
            // dialog has accepted.
            if (IsVisible && e.Key == Key.Return)
            {
                e.Handled = true;
                this.HandleAccept();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleAccept();
        }
        #endregion

        #region UI Methods
        private void HandleAccept()
        {
            string errorMessage = string.Empty;
            // On failure the window stays open and the error is shown; errorMessage is only set
            // when Save returns false.
            bool saved = this.Save(out errorMessage);

            if (saved)
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(this, errorMessage, "Please enter a host", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the current input to the model.
        /// </summary>
        /// <returns></returns>
        private bool Save(out string errorMessage)
        {
            errorMessage = string.Empty;

            // Example: an empty host with username "admin" returns false with the host message. An
            // empty host with every other field empty passes on to the check below.
            if (String.IsNullOrEmpty(sshTunnelModel.SSHHostName))
            {
                if (!String.IsNullOrEmpty(sshTunnelModel.SSHUsername))
                {
                    errorMessage = "You must either enter a host, or disable SSH tunneling.";
                    return false;
                }

                if (!String.IsNullOrEmpty(sshTunnelModel.SSHPassword))
                {
                    errorMessage = "You must either enter a host, or disable SSH tunneling.";
                    return false;
                }

                if (!String.IsNullOrEmpty(sshTunnelModel.SSHPrivateKey))
                {
                    errorMessage = "You must either enter a host, or disable SSH tunneling.";
                    return false;
                }

                if (!String.IsNullOrEmpty(sshTunnelModel.SSHPrivateKeyPassword))
                {
                    errorMessage = "You must either enter a host, or disable SSH tunneling.";
                    return false;
                }
            }

            // This is reached with an empty host only when all other fields are empty too, which
            // means no tunnel. Any filled host marks the tunnel as set, even without a user or
            // key.
            if (String.IsNullOrEmpty(sshTunnelModel.SSHHostName)
                && String.IsNullOrEmpty(sshTunnelModel.SSHUsername)
                && String.IsNullOrEmpty(sshTunnelModel.SSHPassword)
                && String.IsNullOrEmpty(sshTunnelModel.SSHPrivateKey)
                && String.IsNullOrEmpty(sshTunnelModel.SSHPrivateKeyPassword))
            {
                this.IsTunnelModelSet = false;
                return true;
            }

            this.IsTunnelModelSet = true;

            return true;
        }

        /// <summary>
        /// Populates the UI from the model.
        /// </summary>
        private void PopulateUIFromModel()
        {
            // populatingUI stops UpdateModel while the assignments below may fire change handlers,
            // which would otherwise write half-filled values back into the model.
            this.populatingUI = true;
            if (sshTunnelModel == null)
            {
                this.SSHTunnelModel = new HSSSHTunnelModel()
                {
                    SSHRememberPassword = true,
                };
            }

            this.ServerHostTextBox.Text = sshTunnelModel.SSHHostName ?? string.Empty;
            this.ServerLogin.Text = sshTunnelModel.SSHUsername ?? string.Empty;
            this.ServerPassword.PasswordString = sshTunnelModel.SSHPassword ?? string.Empty;
            this.RememberPasswordCheckBox.IsChecked = sshTunnelModel.SSHRememberPassword;
            // A port of 0 means unset and shows as an empty box. UpdateModel turns an empty or
            // non-numeric box back into 0, so the value round-trips.
            if (sshTunnelModel.SSHPort == 0)
                this.SSHPort.Text = string.Empty;
            else
                this.SSHPort.Text = sshTunnelModel.SSHPort.ToString();

            this.PrivateKeyContentsTextBox.Text = sshTunnelModel.SSHPrivateKey;
            this.SSHPrivateKeyPasswordTextBox.PasswordString = sshTunnelModel.SSHPrivateKeyPassword;
            this.populatingUI = false;
        }

        bool populatingUI;
        /// <summary>
        /// Updates the model from the UI.
        /// </summary>
        private void UpdateModel()
        {
            if (populatingUI)
                return;

            sshTunnelModel.SSHHostName = this.ServerHostTextBox.Text ?? string.Empty;
            sshTunnelModel.SSHUsername = this.ServerLogin.Text ?? string.Empty;
            sshTunnelModel.SSHPassword = this.ServerPassword.PasswordString ?? string.Empty;
            sshTunnelModel.SSHRememberPassword = this.RememberPasswordCheckBox.IsChecked.Value;
            int port = 0;
            Int32.TryParse(this.SSHPort.Text ?? string.Empty, out port);
            sshTunnelModel.SSHPort = port;

            sshTunnelModel.SSHPrivateKey = this.PrivateKeyContentsTextBox.Text ?? string.Empty;
            // Text starting with "Failed" is the read error that ImportPrivateKeyButton_Click
            // writes into the box. It is stored as an empty key, not as key contents.
            if ((sshTunnelModel.SSHPrivateKey ?? string.Empty).StartsWith("Failed"))
            {
                sshTunnelModel.SSHPrivateKey = String.Empty;
            }

            sshTunnelModel.SSHPrivateKeyPassword = this.SSHPrivateKeyPasswordTextBox.PasswordString ?? string.Empty;

            // Called after every copy, so the button states follow each edit.
            this.UpdateCanSave();

            this.UpdateValidatePrivateKeyButton();
        }

        private void AnyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateModel();
        }

        private void UpdateCanSave()
        {
            bool enabled = true;


            this.SaveButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Validate depends on the box text, while the key password box depends on the stored key.
        /// After a failed import the box holds the error text, so Validate is enabled but the key
        /// password box stays disabled.
        /// </summary>
        public void UpdateValidatePrivateKeyButton()
        {
            if (String.IsNullOrEmpty(this.PrivateKeyContentsTextBox.Text))
            {
                this.ValidateButton.IsEnabled = false;
            }
            else
            {
                this.ValidateButton.IsEnabled = true;
            }

            this.SSHPrivateKeyPasswordTextBox.IsEnabled = (this.sshTunnelModel.SSHPrivateKey ?? string.Empty).Length > 0;
        }

        /// <summary>
        /// Resets every control to the new-model defaults, with Remember password checked. It then
        /// syncs the model explicitly, so the model ends up empty whatever change handlers ran
        /// during the resets.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            ServerHostTextBox.Text = string.Empty;
            ServerLogin.Text = string.Empty;
            ServerPassword.PasswordString = string.Empty;
            RememberPasswordCheckBox.IsChecked = true;
            SSHPort.Text = string.Empty;
            SSHPrivateKeyPasswordTextBox.PasswordString = string.Empty;
            PrivateKeyContentsTextBox.Text = string.Empty;
            UpdateModel();
            UpdateValidatePrivateKeyButton();
            UpdateCanSave();
        }
        private void ServerPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateModel();
            UpdateCanSave();
        }

        /// <summary>
        /// Reads the whole chosen file as text; a read error is written into the key box in place
        /// of a key. UpdateModel runs even when the file dialog is cancelled.
        /// </summary>
        private void ImportPrivateKeyButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = "*",
                Filter = "All files (*.*)|*.*",
            };

            if (System.Windows.Forms.DialogResult.OK == openFileDialog.ShowDialog())
            {
                string contents = string.Empty;
                try
                {
                    contents = System.IO.File.ReadAllText(openFileDialog.FileName);
                }
                catch (Exception err)
                {
                    contents = String.Format("Failed to read keyfile with error:\r\n{0}", err.ToString());
                }

                this.PrivateKeyContentsTextBox.Text = contents;
            }

            UpdateModel();
        }

        /// <summary>
        /// Validates the key box text and key password box directly, not the model, through the
        /// Chilkat helper. An empty error message is replaced, so the failure alert always has
        /// text.
        /// </summary>
        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            string privateKeyContents = this.PrivateKeyContentsTextBox.Text;
            string privateKeyPassword = SSHPrivateKeyPasswordTextBox.PasswordString;
            string errorMessage = String.Empty;
            string messageContents = String.Empty;
            bool valid = HSChilkatSSHTunnelHelper.ValidateSSHPrivateKey(privateKeyContents, privateKeyPassword, out errorMessage, out messageContents);

            if (false == valid)
            {
                if (String.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = "No details available";
                }
                MessageBox.Show(this, errorMessage, String.Format("Failed to validate"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(this, "Keyfile and password have been validated.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion

        /// <summary>
        /// Event occurs when remember password is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RememberPasswordCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.UpdateModel();
        }
    }
}
