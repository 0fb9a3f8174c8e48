/*
 * A modal dialog that checks a master password change and then closes. The current-password box is
 * enabled only when a master password is already stored. Accept runs three checks in order and
 * stops at the first failure with an error box: the current password against the stored one
 * (skipped when none is stored), a non-empty new password, and an exact match between the two
 * new-password boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SQLPro.Core.Preferences
{
    /// <summary>
    /// Interaction logic for SetMasterPasswordWindow.xaml
    /// </summary>
    public partial class SetMasterPasswordWindow : Window
    {
        public SetMasterPasswordWindow()
        {
            InitializeComponent();

            if(SQLProPreferences.Instance.MasterPassword != null
                && false == String.IsNullOrEmpty(SQLProPreferences.Instance.MasterPassword))
            {
                CurrentMasterPasswordBox.IsEnabled = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // String.Equals compares ordinally and case-sensitively, so "Secret" and "secret"
            // count as different passwords.
            if (false == String.IsNullOrEmpty(SQLProPreferences.Instance.MasterPassword) &&
                false == SQLProPreferences.Instance.MasterPassword.Equals(CurrentMasterPasswordBox.Password))
            {
                MessageBox.Show("The existing password has been entered incorrectly.", "Invalid password", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if(String.IsNullOrEmpty(NewMasterPasswordBox.Password))
            {
                MessageBox.Show("A master password has not been entered.", "Master password required", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if(!NewMasterPasswordBox.Password.Equals(ConfirmMasterPasswordBox.Password))
            {
                MessageBox.Show("The entered passwords do not match. You must enter matching passwords.", "Passwords do not match", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SQLProPreferences.Instance.MasterPassword = NewMasterPasswordBox.Password;
            SQLProPreferences.Instance.SaveAndUpdate();

            this.DialogResult = true;
            this.Close();
        }
    }
}
