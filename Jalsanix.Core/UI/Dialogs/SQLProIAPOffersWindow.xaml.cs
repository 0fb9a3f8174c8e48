/*
 * Offers monthly, yearly and lifetime store purchases built from UWPSubscriptionHelper.IAPs. Once
 * the content renders, it fills the labels, preselects yearly and starts a one-second polling
 * timer. It closes when no offers exist, and hides itself in favour of the license dialog when any
 * of the three types is missing. The chosen offer is kept as selectIAPID, which resetTrialButton
 * and the purchase button look up. The timer stops once a license or subscription appears, then
 * logs and closes on the main thread with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Threading;
using Jalsanix.Core.License;
using Jalsanix.UWP;
using Jalsanix.Core.Helpers;
using Jalsanix.Core.Threading;
using Jalsanix.Core.Extensions;

namespace Jalsanix.Core.UI.Dialogs
{
    public partial class SQLProIAPOffersWindow : Window
    {
        /// <summary>
        /// Blocks a second purchase prompt while PromptToSubscribe is still running.
        /// </summary>
        bool waitingForPurchase = false;
        /// <summary>
        /// Created in TrySetupPurchasedTimer, then stopped and set to null by DoCheckPurchasedTimer
        /// on the first successful check.
        /// </summary>
        private System.Threading.Timer checkPurchaseTimer;

        /// <summary>
        /// Sent with the analytics events under the "DatabaseType" key.
        /// </summary>
        protected string databaseClassDisplayName { get; private set; }

        public SQLProIAPOffersWindow(string databaseClassDisplayName)
        {
            this.InitializeComponent();
            
            this.databaseClassDisplayName = databaseClassDisplayName;
            // The yearly check image becomes visible again when OnContentRendered preselects
            // yearly.
            this.ImgYearlySubscription.Visibility = Visibility.Collapsed;
            this.ImgLifetimeSubscription.Visibility = Visibility.Collapsed;

            // Subscribes to theme changes, then calls the handler once with null to set the
            // initial checkmark.
            ApplicationPrefereces.Instance.OnApplicationThemeUpdated += new ApplicationThemeUpdatedEvent(OnApplicationThemeUpdated);
            OnApplicationThemeUpdated(null);
        }

        private void OnApplicationThemeUpdated(ApplicationPrefereces sender)
        {
            BitmapImage imageSource = null;
            var theme = ApplicationPrefereces.Instance.ApplicationTheme;

            // A theme other than Light or Dark leaves imageSource null, so the resource is set to
            // null.
            switch (theme)
            {
                case ApplicationTheme.Light:
                    imageSource = new BitmapImage(ResourceHelper.UriForResourceNamed("Checkmark.png"));
                    break;
                case ApplicationTheme.Dark:
                    imageSource = new BitmapImage(ResourceHelper.UriForResourceNamed("CheckmarkDark.png"));
                    break;
            }

            // Replaces the window resource named "Checkmark" with the image that matches the
            // theme.
            this.Resources["Checkmark"] = imageSource;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // With no offers the window closes at once without setting DialogResult.
            if(null == UWPSubscriptionHelper.IAPs || 0 == UWPSubscriptionHelper.IAPs.Count)
            {
                Close();
                return;
            }

            var monthlyIAP = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Monthly).FirstOrDefault();
            var yearlyIAP = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Yearly).FirstOrDefault();
            var lifetimeIAP = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Lifetime).FirstOrDefault();

            // The selection handlers and resetTrialButton use their lookup results without null
            // checks, so all three types must be present before the offers are shown.
            if (null == monthlyIAP || null == yearlyIAP || null == lifetimeIAP)
            {
                HSLogHelper.LogInfo("Invalid IAPs. Going to display license key dialog instead.");
                
                // The window is hidden first, then the modal license dialog is shown over it.
                this.Visibility = Visibility.Collapsed;
                this.DisplayLicenseDialog();
                return;
            }

            this.LabelMonthlyTitle.Content = monthlyIAP.Title;
            this.LabelMonthlyDetails.Content = string.Format("Seven day Free Trial, then {0} per month",
                                                             monthlyIAP.PriceDisplay);
            this.LabelYearlyTitle.Content = string.Format("{0} (Best value)",
                                                          yearlyIAP.Title);
            this.LabelYearlyDetails.Content = string.Format("Seven day Free Trial, then {0} per year",
                                                             yearlyIAP.PriceDisplay);
            this.LabelLifetimeTitle.Content = lifetimeIAP.Title;
            this.LabelLifetimeDetails.Content = lifetimeIAP.PriceDisplay;

            // Preselects the yearly offer; the handler does not read its arguments.
            btnYearlySubscription_Click(null, null);
            resetTrialButton();

            // Polling starts only after valid offers have been shown.
            TrySetupPurchasedTimer();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// IAPId of the currently selected offer; empty until a selection handler runs.
        /// </summary>
        string selectIAPID = string.Empty;

        private void btnMonthlySubscription_Click(object sender, RoutedEventArgs e)
        {
            var iap = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Monthly).FirstOrDefault();
            // Relies on OnContentRendered having found a Monthly entry.
            selectIAPID = iap.IAPId;
            ImgMonthlySubscription.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed keeps the space of the unselected check images in the
            // layout.
            ImgYearlySubscription.Visibility = Visibility.Hidden;
            ImgLifetimeSubscription.Visibility = Visibility.Hidden;

            resetTrialButton();
        }

        private void btnYearlySubscription_Click(object sender, RoutedEventArgs e)
        {
            var iap = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Yearly).FirstOrDefault();
            selectIAPID = iap.IAPId;
            ImgYearlySubscription.Visibility = Visibility.Visible;
            ImgMonthlySubscription.Visibility = Visibility.Hidden;
            ImgLifetimeSubscription.Visibility = Visibility.Hidden;

            resetTrialButton();
        }

        private void LifetimeSubscriptionButton_Click(object sender, RoutedEventArgs e)
        {
            var iap = UWPSubscriptionHelper.IAPs.Where(x => x.IAPType == WindowsAppStoreIAPType.Lifetime).FirstOrDefault();
            selectIAPID = iap.IAPId;
            ImgYearlySubscription.Visibility = Visibility.Hidden;
            ImgMonthlySubscription.Visibility = Visibility.Hidden;
            ImgLifetimeSubscription.Visibility = Visibility.Visible;

            resetTrialButton();
        }

        private void resetTrialButton()
        {
            // Matches the selected id with ordinal string equality.
            var iap = UWPSubscriptionHelper.IAPs.Where(x => x.IAPId.Equals(selectIAPID)).FirstOrDefault();

            // If the yearly offer's PriceDisplay is "9.99", the button shows "START FREE TRIAL"
            // with "Seven days free trial, then 9.99 per year."
            switch (iap.IAPType)
            {
                case WindowsAppStoreIAPType.Lifetime:
                    LabelSubscriptionBugttonTitle.Content = "PURCHASE NOW";
                    LabelSubscriptionBugttonDetails.Content = string.Format("{0}",
                                                                            iap.PriceDisplay);
                    break;
                case WindowsAppStoreIAPType.Monthly:
                    LabelSubscriptionBugttonTitle.Content = "START FREE TRIAL";
                    LabelSubscriptionBugttonDetails.Content = string.Format("Seven days free trial, then {0} per month.",
                                                                            iap.PriceDisplay);
                    break;
                case WindowsAppStoreIAPType.Yearly:
                    LabelSubscriptionBugttonTitle.Content = "START FREE TRIAL";
                    LabelSubscriptionBugttonDetails.Content = string.Format("Seven days free trial, then {0} per year.",
                                                                            iap.PriceDisplay);
                    break;
                // Any other type leaves the button labels as they were.
                default:
                    break;
            }
        }

        private void btnStartFreeTrail_Click(object sender, RoutedEventArgs e)
        {
            if (this.waitingForPurchase)
                return;

            WindowsAppStoreIAP iap = UWPSubscriptionHelper.IAPs.Where(x => x.IAPId.Equals(selectIAPID)).FirstOrDefault();
            HSLogHelper.LogEvent("StartPurchaseClicked", new Dictionary<string, string>() { { "Title", iap.Title }, { "DatabaseType", this.databaseClassDisplayName }, { "From", "IAPOffersWindow" } });

            this.waitingForPurchase = true;

            // GetWindow on a Window returns that window; its native handle is passed on to the
            // subscribe prompt.
            Window ownerWindow = Window.GetWindow(this);
            IntPtr windowHandle = new WindowInteropHelper(ownerWindow).Handle;

            try
            {
                // The purchase outcome is not read here; the polling timer picks it up.
                HSIAPSubscriptionHelper.Instance.PromptToSubscribe(windowHandle, selectIAPID);
            }
            catch (Exception ex)
            {
                // Any failure is shown in an error message box, and the window stays open.
                MessageBox.Show(ownerWindow, ex.Message, 
                                "Failed to access windows store.",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Cleared after the call returns or throws, so the button can be used again.
            this.waitingForPurchase = false;
        }

        private void TrySetupPurchasedTimer()
        {
            // A due time of zero runs the first check at once, then every second on a thread-pool
            // thread.
            this.checkPurchaseTimer = new System.Threading.Timer(state =>
            {
                this.DoCheckPurchasedTimer();
            },
            null,
            TimeSpan.Zero, TimeSpan.FromSeconds(1.0));
        }

        private void DoCheckPurchasedTimer()
        {
            // Polling continues while there is neither an active license nor a purchased
            // subscription.
            if (false == HSLicense.Instance.IsLicenseActive && false == HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription)
                return;

            // Disables further callbacks before the work is handed to the UI thread.
            this.checkPurchaseTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.checkPurchaseTimer = null;

            // Logging and closing touch the window, so they are marshalled to the main thread.
            HSThread.RunOnMainThread(() =>
            {
                // When the window is not active at that moment it neither logs nor closes; the
                // timer is already stopped, so this check is not made again.
                if (false == this.IsActive)
                    return;

                // A purchased subscription is logged as a trial start with the selected id;
                // otherwise the license became active and its email is logged.
                if (HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription)
                {
                    HSLogHelper.LogEvent("StartTrial", new Dictionary<string, string>() { { "IAP", selectIAPID ?? "<unknown>" } });
                }
                else
                {
                    string email = HSLicense.Instance.LicenseEmail;
                    HSLogHelper.LogEvent("LicenseUnlock", new Dictionary<string, string>() { { "Source", string.Format("{0}", email) } });
                }

                this.DialogResult = true;
                this.Close();
            });
        }

        private void HLRestorePurchase_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HLPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            Launcher.LaunchURL(new Uri("https://www.vendor.example/privacypolicy.html"));
        }

        private void HLTermsAndConditions_Click(object sender, RoutedEventArgs e)
        {
            Launcher.LaunchURL(new Uri("https://www.vendor.example/termsofuse.html"));
        }

        private void DisplayLicenseDialog()
        {
            // Captured before the dialog opens so that only a license activated inside it counts;
            // one that was already active leaves this window open.
            bool wasLicenseActive = HSLicense.Instance.IsLicenseActive;

            new SQLProLicenseDialog()
            {
                Owner = this,
            }.ShowDialog();

            // Did they enter a new license?
            if (false == wasLicenseActive && HSLicense.Instance.IsLicenseActive)
            {
                // Logs the license email as the unlock source, formatted through string.Format.
                string email = HSLicense.Instance.LicenseEmail;
                HSLogHelper.LogEvent("LicenseUnlock", new Dictionary<string, string>() { { "Source", string.Format("{0}", email) } });

                this.DialogResult = true;
                this.Close();
            }
        }

        private void HLHaveExistingLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            this.DisplayLicenseDialog();
        }

        /// <summary>
        /// Lets the label drag the window; marking the event handled stops it from bubbling to
        /// parent handlers.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(MouseButton.Left == e.ChangedButton)
            {
                this.DragMove();
                e.Handled = true;
            }
        }

        private void imgClose_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover version of the close graphic; MouseLeave swaps it back.
            this.CloseCanvasMouseOver.Visibility = Visibility.Visible;
            this.CloseCanvas.Visibility = Visibility.Collapsed;
        }

        private void imgClose_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CloseCanvasMouseOver.Visibility = Visibility.Collapsed;
            this.CloseCanvas.Visibility = Visibility.Visible;
        }

        private void HLPurchaseAndRequestLicense_Click(object sender, RoutedEventArgs e)
        {
            // Logs the store launch, opens the store, then shows the license dialog modally so a
            // key can be entered after buying.
            HSLogHelper.LogEvent("LaunchStoreClicked", new Dictionary<string, string>() { { "DatabaseType", this.databaseClassDisplayName } });
            HSLicense.Instance.LaunchStore();
            this.DisplayLicenseDialog();
        }
    }
}
