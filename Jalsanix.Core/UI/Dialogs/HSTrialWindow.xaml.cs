/*
 * Shows how many trial days remain, reading HSLicense.Instance.DaysLeft once in the constructor to
 * set the label, the progress bar and the text of the continue button. The Purchase and Activate
 * buttons both go through ShowLicenseDialog, which closes this window with a true result once a
 * license is active. Left-button presses on the background drag the window, unless the refresh
 * image was just pressed. Escape closes the window without setting DialogResult, so ShowDialog
 * returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core.License;

namespace Jalsanix.Core.UI.Dialogs
{
    public partial class HSTrialWindow : Window
    {
        /// <summary>
        /// Set on mouse-down over the refresh image and cleared on any mouse-up, so pressing the
        /// image does not start a window drag.
        /// </summary>
        private bool isImageClicked = false;

        public HSTrialWindow()
        {
            InitializeComponent();

            int daysLeft = HSLicense.Instance.DaysLeft;

            // Zero or negative counts as expired.
            if (daysLeft <= 0)
            {
                this.TrialLabel.Content = "Trial expired";
                this.DaysRemainingProgressBar.Value = 0;

                this.ContinueTrialButton.Content = "Exit";
            }
            else
            {
                this.DaysRemainingProgressBar.Value = daysLeft;
                // For 1 day this reads "You have 1 day left of your trial."; for 5 it reads "You
                // have 5 days left of your trial."
                this.TrialLabel.Content = string.Format("You have {0} day{1} left of your trial.", daysLeft.ToString(), 1 == daysLeft ? "" : "s");

                this.ContinueTrialButton.Content = "Continue trial";
            }
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isImageClicked = false;
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            HSLicense.Instance.LaunchStore();
            // The store is opened first, then the license dialog is shown modally so a key can be
            // entered.
            this.ShowLicenseDialog();
        }

        private void ContinueTrialButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ShowLicenseDialog()
        {
            new SQLProLicenseDialog()
            {
                Owner = this,
            }.ShowDialog();

            // Did they enter a new license?
            if (true == HSLicense.Instance.IsLicenseActive)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLicenseDialog();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are filtered out.
            if (!isImageClicked && MouseButton.Left == e.ChangedButton)
            {
                this.DragMove();
            }
        }

        private void imgRefresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isImageClicked = true;
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isImageClicked = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                this.Close();
            }
        }
    }
}
