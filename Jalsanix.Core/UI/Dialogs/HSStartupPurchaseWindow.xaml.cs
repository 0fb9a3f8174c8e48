/*
 * Offers a store subscription when the app starts and closes itself, reporting success to whoever
 * showed it modally, once a license or subscription becomes active. After the first render it
 * waits briefly for the in-app purchase list, shows the trial length and price of the monthly item
 * (or the first item), and starts a one-second timer that polls license and subscription state.
 * The purchase button prompts the store with the id chosen for display. The license-key path opens
 * a modal dialog and closes when the license goes from inactive to active. selectIAPID stays empty
 * until the display step fills it, so the purchase click only proceeds after that step.
 */
using Jalsanix.Core.License;
using Jalsanix.Core.Threading;
using Jalsanix.UWP;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Jalsanix.Core.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for HSStartupPurchaseWindow.xaml
    /// </summary>
    public partial class HSStartupPurchaseWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Blocks re-entry into PurchaseButton_Click while PromptToSubscribe runs; it is cleared
        /// after the call returns or throws.
        /// </summary>
        private bool waitingForPurchase = false;
        /// <summary>
        /// Id of the displayed item, filled by UpdateIAPDisplay and used both to look up the item
        /// to buy and to tag the trial log event.
        /// </summary>
        private string selectIAPID = string.Empty;
        /// <summary>
        /// Created only after the item list is available, then stopped and set to null once a
        /// license or subscription is found.
        /// </summary>
        private Timer checkPurchaseTimer;

        public HSStartupPurchaseWindow()
        {
            this.InitializeComponent();
            AppNameRun.Text = AppHelper.AppName;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Attempt to grab our IAP
            uint iterations = 0;
            // The post-increment compares the old value, so the loop sleeps at most 8 times (0
            // through 7), about 2 seconds in 250 ms steps, and exits early once the list appears;
            // the UI thread is blocked meanwhile.
            while (UWPSubscriptionHelper.IAPs == null &&
                iterations ++ < 8)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(250));
            }

            // We cannot continue. Close this shawty.
            if(UWPSubscriptionHelper.IAPs == null)
            {
                // Without items there is nothing to show or buy, so the window closes and no
                // polling timer is started.
                this.Close();
                return;
            }

            this.UpdateIAPDisplay();
            this.TrySetupPurchasedTimer();
        }

        private void UpdateIAPDisplay()
        {
            if (UWPSubscriptionHelper.IAPs == null)
            {
                return;
            }

            // Prefers the Monthly item and falls back to the first item; on an empty list the
            // texts and selectIAPID stay unchanged.
            var monthlyIAP = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Monthly).FirstOrDefault();
            if (monthlyIAP == null)
            {
                monthlyIAP = UWPSubscriptionHelper.IAPs.FirstOrDefault();
            }

            if (monthlyIAP != null)
            {
                this.selectIAPID = monthlyIAP.IAPId;
                // A TrialLength of 7, for example, shows "7 days".
                this.TrialRangeRun.Text = string.Format("{0} days", monthlyIAP.TrialLength);
                this.PriceRun.Text = string.Format("{0}", monthlyIAP.PriceDisplay);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            HSLogHelper.LogEvent("StartupPurchaseCloseButton");
            this.Close();
        }

        private void imgClose_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseCanvasMouseOver.Visibility = Visibility.Visible;
            CloseCanvas.Visibility = Visibility.Hidden;
        }

        private void imgClose_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseCanvasMouseOver.Visibility = Visibility.Hidden;
            CloseCanvas.Visibility = Visibility.Visible;
        }

        private void HLRestorePurchase_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HLPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            Launcher.LaunchURL(new Uri("https://www.vendor-site.example/privacypolicy.html"));
        }

        private void HLTermsAndConditions_Click(object sender, RoutedEventArgs e)
        {
            Launcher.LaunchURL(new Uri("https://www.vendor-site.example/termsofuse.html"));
        }

        private void HLPurchaseAndRequestLicense_Click(object sender, RoutedEventArgs e)
        {
            HSLogHelper.LogEvent("LaunchStoreClicked");
            // The license dialog follows the store launch so a key obtained there can be entered
            // right away.
            HSLicense.Instance.LaunchStore();
            this.DisplayLicenseDialog();
        }

        private void DisplayLicenseDialog()
        {
            // Read before the modal dialog so a change made inside it can be detected afterwards.
            var existingLicense = HSLicense.Instance.IsLicenseActive;
            var dialog = new SQLProLicenseDialog();
            dialog.Owner = this;
            dialog.ShowDialog();

            // If it wasnt active before and now is, lets close this one as well
            if (existingLicense == false &&
                HSLicense.Instance.IsLicenseActive == true)
            {
                var email = HSLicense.Instance.LicenseEmail;

                // The second part of Source is a fixed mask; only the email is logged as is.
                HSLogHelper.LogEvent("LicenseUnlock", new Dictionary<string, string>() { { "Source", String.Format("{0} - {1}", email, "****") } });
                // Reports success to the code that showed this window modally.
                this.DialogResult = true;
                this.Close();
                return;
            }
        }

        private void HLHaveExistingLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            this.DisplayLicenseDialog();
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.waitingForPurchase)
            {
                return;
            }

            if(UWPSubscriptionHelper.IAPs == null)
            {
                return;
            }

            // A click before UpdateIAPDisplay has set the id finds no matching item and does
            // nothing.
            var IAP = UWPSubscriptionHelper.IAPs.Where(x => x.IAPId.Equals(this.selectIAPID)).FirstOrDefault();
            if (IAP == null)
            {
                return;
            }

            HSLogHelper.LogEvent("StartPurchaseClicked", new Dictionary<string, string>() { { "Title", IAP.Title }, { "From", "StartupPurchaseWindow" } });

            // Ensure they cannot start a purchase twice.
            this.waitingForPurchase = true;

            var owner = Window.GetWindow(this);
            var hWndSource = new WindowInteropHelper(owner);

            // The store prompt is given this window's handle so it is parented to it.
            IntPtr hwnd = hWndSource.Handle;
            try
            {
                HSIAPSubscriptionHelper.Instance.PromptToSubscribe(hwnd, this.selectIAPID);
            }
            catch(Exception exception)
            {
                MessageBox.Show(owner, exception.Message, "Failed to access windows store.", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached after both success and a caught failure, so another purchase can be started.
            this.waitingForPurchase = false;

            return;
        }

        private void TrySetupPurchasedTimer()
        {
            // A zero due time runs the first check at once, then once per second on a thread pool
            // thread rather than the UI thread.
            this.checkPurchaseTimer = new Timer(
                   callback: e => DoCheckPurchasedTimer(), 
                   state: null,
                   dueTime: TimeSpan.Zero, 
                   period: TimeSpan.FromSeconds(1));
        }

        private void DoCheckPurchasedTimer()
        {
            // We have an active license, lets close
            var valid = HSLicense.Instance.IsLicenseActive || HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription;

            // Neither a license nor a subscription yet, so the next tick checks again.
            if (!valid)
            {
                // Carry on.
                return;
            }

            // Prevent future calls
            this.checkPurchaseTimer.Change(-1, -1);

            // Change(-1, -1) has already halted further ticks; clearing the field drops the
            // stopped timer.
            checkPurchaseTimer = null;

            // Window members must be used on the UI thread, so logging and closing are marshalled
            // there.
            HSThread.RunOnMainThread(() =>
            {
                // If this window is not the active one at that moment, it stays open, and because
                // the timer is already stopped nothing closes it later.
                if (!this.IsActive)
                {
                    return;
                }

                // A store subscription is logged as a trial start; otherwise the license check
                // must have succeeded.
                if (HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription)
                {
                    HSLogHelper.LogEvent("StartTrial", new Dictionary<string, string>() { { "IAP", this.selectIAPID ?? "<unknown>" } });
                }
                else
                {
                    var email = HSLicense.Instance.LicenseEmail;
                    HSLogHelper.LogEvent("LicenseUnlock", new Dictionary<string, string>() { { "Source", String.Format("{0} - {1}", email, "****") } });
                }

                this.DialogResult = true;
                Close();
            });
        }
    }
}
