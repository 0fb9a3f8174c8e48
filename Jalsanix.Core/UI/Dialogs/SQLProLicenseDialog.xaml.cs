/*
 * Shows and checks the activation details the user types. Every change to the e-mail or key text
 * re-runs the license validator and rewrites the state label, and for subscription keys it also
 * reads the stored expiration from the subscription helper singleton. When that expiration is
 * still unknown, the dialog asks the helper to fetch it from the website. The helper's
 * started-loading and changed events then swap the refresh icon for the spinner and back, and
 * redraw the label. The licenseExpirationProgressIndicatorSpinning flag carries the spinner state
 * between those events and the display code. Accept saves the entries to the license singleton and
 * closes with true unless the key is locked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalsanix.UWP;

using Jalsanix.Core.Helpers;
using Jalsanix.Core.License;
using System.Reflection;

namespace Jalsanix.Core.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for SQLProLicenseDialog.xaml
    /// </summary>
    public partial class SQLProLicenseDialog : Window
    {
        /// <summary>
        /// Set while the refresh icon is pressed, so the window's own mouse-down handler, which the
        /// routed event reaches after the icon, does not start dragging the window.
        /// </summary>
        bool isImageClicked;

        /// <summary>
        /// True from the helper's started-loading event until a display update or fetch start
        /// clears it; while it is true, UpdateLicenseDisplay keeps the refresh icon hidden so only
        /// the spinner shows.
        /// </summary>
        private bool licenseExpirationProgressIndicatorSpinning;

        public SQLProLicenseDialog()
        {
            InitializeComponent();

            TitleLabel.Content = string.Format("{0} Activation", Jalsanix.Core.AppHelper.AppName);

            string versionNumber = Assembly.GetEntryAssembly().GetName().Version.ToString();
            while (versionNumber.EndsWith(".0"))
                versionNumber = versionNumber.Substring(0, versionNumber.Length - 2);

            VersionLabel.Content = string.Format("Version: {0}", versionNumber);

            // The helper is a shared singleton, so these handlers stay attached until OnClosing
            // removes them.
            Jalsanix.Core.License.HSLicenseSubscriptionHelper.Instance.OnExpirationDateStartedLoading += HSLicenseSubscriptionHelper_OnExpirationDateStartedLoading;
            Jalsanix.Core.License.HSLicenseSubscriptionHelper.Instance.OnExpirationDateChanged += HSLicenseSubscriptionHelper_OnExpirationDateChanged;

            // Setting Text raises TextChanged, which runs UpdateLicenseState, so the saved values
            // are validated and the label is filled as soon as the dialog opens.
            EmailAddressTextBox.Text = HSLicense.Instance.LicenseEmail;
            LicenseKeyTextBox.Text = HSLicense.Instance.LicenseKey;

            ApplicationPrefereces.Instance.OnApplicationThemeUpdated += OnApplicationThemeUpdated;
            // Called once directly to load the refresh image for the current theme; later theme
            // changes arrive through the event.
            OnApplicationThemeUpdated(null);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Detaching here keeps the singleton from calling into this window after it closes.
            Jalsanix.Core.License.HSLicenseSubscriptionHelper.Instance.OnExpirationDateStartedLoading -= HSLicenseSubscriptionHelper_OnExpirationDateStartedLoading;
            Jalsanix.Core.License.HSLicenseSubscriptionHelper.Instance.OnExpirationDateChanged -= HSLicenseSubscriptionHelper_OnExpirationDateChanged;
        }

        /// <summary>
        /// Runs when the helper has a new expiration value. It ends the loading state, redraws the
        /// label from the current text, and may start another fetch if the expiration is still
        /// unknown.
        /// </summary>
        private void HSLicenseSubscriptionHelper_OnExpirationDateChanged()
        {
            string licenseKey = LicenseKeyTextBox.Text.Trim();
            string emailAddress = EmailAddressTextBox.Text.Trim();

            RefreshImage.Visibility = Visibility.Visible;
            ProgressSpinner.Visibility = Visibility.Hidden;
            licenseExpirationProgressIndicatorSpinning = false;

            HSLicenseKeyStyle licensingStyle = HSLicense.Instance.IsLicenseValid(licenseKey, emailAddress);
            UpdateLicenseDisplay(licensingStyle, licenseKey);
            UpdateLicenseExpirationDateIfItsFromLicenseKey();
        }

        private void OnApplicationThemeUpdated(object sender)
        {
            string refreshImageName = string.Empty;

            switch (ApplicationPrefereces.Instance.ApplicationTheme)
            {
                case Jalsanix.Core.ApplicationTheme.Light:
                    refreshImageName = "Refresh.png";
                    break;
                case Jalsanix.Core.ApplicationTheme.Dark:
                    refreshImageName = "RefreshDark.png";
                    break;
            }

            // The image element binds RefreshImage as a DynamicResource, so replacing this entry
            // swaps the icon without touching the element.
            Resources["RefreshImage"] = new System.Windows.Media.Imaging.BitmapImage(ResourceHelper.UriForResourceNamed(refreshImageName));
        }

        /// <summary>
        /// Starts a website fetch only for a subscription key whose stored expiration type is still
        /// Unknown; purchase keys, locked keys, and validated or trusted expirations return early.
        /// </summary>
        private void UpdateLicenseExpirationDateIfItsFromLicenseKey()
        {
            var licenseKey = LicenseKeyTextBox.Text.Trim();
            var emailAddress = EmailAddressTextBox.Text.Trim();

            HSLicense license = HSLicense.Instance;

            HSLicenseKeyStyle licenseStyle = license.IsLicenseValid(licenseKey, emailAddress);
            if (licenseStyle != HSLicenseKeyStyle.HSLicenseKeyStyleSingleSubscription)
            {
                return;
            }

            HSLicenseExpirationDate expiration = HSLicenseSubscriptionHelper.Instance.ExpirationTimestampForLicense(licenseKey);
            if (expiration.ExpirationDateType != HSLicenseExpirationDateType.HSLicenseExpirationDateTypeUnknown)
            {
                return;
            }

            BeginLoadingLicenseExpiration();
        }

        /// <summary>
        /// Writes the state text and colour for the given key style and decides whether the refresh
        /// icon or the spinner shows; only the subscription case reads the expiration.
        /// </summary>
        private void UpdateLicenseDisplay(
            HSLicenseKeyStyle licenseKeyStyle,
            string licenseKey)
        {
            bool shouldBeginTimerForExpirationDate = false;
            bool isSubscription = false;

            // Reset to the theme's text brush first, because the expired branch below paints the
            // label red and that colour would otherwise carry over to later states.
            LicenseStateLabel.Foreground = Application.Current.FindResource("TextboxForegroundBrush") as SolidColorBrush;

            switch (licenseKeyStyle)
            {
                case HSLicenseKeyStyle.HSLicenseKeyStyleLocked:
                    LicenseStateLabel.Content = "Invalid license";
                    // Measure with an unbounded size recomputes the label's desired size for its
                    // new text.
                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    break;

                case HSLicenseKeyStyle.HSLicenseKeyStyleSinglePurchase:
                    LicenseStateLabel.Content = "Valid license";
                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    break;

                case HSLicenseKeyStyle.HSLicenseKeyStyleSingleSubscription:
                    isSubscription = true;
                    
                    HSLicenseExpirationDate expiration = HSLicenseSubscriptionHelper.Instance.ExpirationTimestampForLicense(licenseKey);
                    // The stored timestamp is Unix seconds shown as a UTC date; for example, 0
                    // becomes "January 1, 1970".
                    DateTime expirationDate = DateTimeOffset.FromUnixTimeSeconds(expiration.ExpirationTimestamp).UtcDateTime;
                    string date = expirationDate.ToString("MMMM d, yyyy");

                    uint expirationTimestamp = 0;
                    switch (expiration.ExpirationDateType)
                    {
                        case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeUnknown:
                            // An unconfirmed date gets 604800 seconds (seven days) added before
                            // the expiry test, so a stored 1,000,000 is treated as expired only
                            // once the current time passes 1,604,800.
                            expirationTimestamp = expiration.ExpirationTimestamp + (60 * 60 * 24 * 7);
                            break;
                        case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeValidated:
                        case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeTrusted:
                            expirationTimestamp = expiration.ExpirationTimestamp;
                            break;

                    }

                    var now = DateTimeOffset.Now.ToUnixTimeSeconds();
                    // The uint is widened to long for the comparison with the current Unix time.
                    if (expirationTimestamp < now)
                    {
                        // Subscription is expired
                        string content = null;
                        // A lifetime license past its date is reported as deactivated rather than
                        // expired, with the same date.
                        if (expiration.IsLifetime)
                            content = string.Format("Deactivated {0}", date);
                        else
                            content = string.Format("Expired {0}", date);

                        LicenseStateLabel.Content = content;
                        LicenseStateLabel.Foreground = System.Windows.Media.Brushes.Red;
                        LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    }
                    else
                    {
                        switch (expiration.ExpirationDateType)
                        {
                            case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeUnknown:
                                if (expiration.IsLifetime)
                                {
                                    string licenseStateMessageAfterPurchase = "Valid license. Expires: Never (Lifetime)";
                                    LicenseStateLabel.Content = licenseStateMessageAfterPurchase;
                                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                }
                                else
                                {
                                    // Only this unknown, non-lifetime case leaves the spinner
                                    // state untouched; every other path hides the spinner below.
                                    shouldBeginTimerForExpirationDate = true;

                                    string licenseStateMessageAfterPurchase = "Valid license. Expires: <Unknown>";
                                    LicenseStateLabel.Content = licenseStateMessageAfterPurchase;
                                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                }
                                break;

                            case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeValidated:
                            case HSLicenseExpirationDateType.HSLicenseExpirationDateTypeTrusted:
                                if (expiration.IsLifetime)
                                {
                                    string licenseStateMessageAfterPurchase = "Valid license. Expires: Never (Lifetime)";
                                    LicenseStateLabel.Content = licenseStateMessageAfterPurchase;
                                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                }
                                else
                                {
                                    string licenseStateMessageAfterPurchase = string.Format("Valid license. Expires: {0}", date);
                                    LicenseStateLabel.Content = licenseStateMessageAfterPurchase;
                                    LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                }
                                break;
                        }
                    }
                    break;
            }

            if (!shouldBeginTimerForExpirationDate)
            {
                ProgressSpinner.Visibility = Visibility.Hidden;
                licenseExpirationProgressIndicatorSpinning = false;
            }

            // Subscriptions show the refresh icon unless a fetch is in progress; other key styles
            // never show it.
            if (isSubscription)
            {
                if (!licenseExpirationProgressIndicatorSpinning)
                {
                    RefreshImage.Visibility = Visibility.Visible;
                }
                else
                {
                    RefreshImage.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                RefreshImage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Raised by the helper when a fetch starts; the flag set here is what later keeps the
        /// refresh icon hidden in UpdateLicenseDisplay.
        /// </summary>
        private void HSLicenseSubscriptionHelper_OnExpirationDateStartedLoading()
        {
            ProgressSpinner.Visibility = Visibility.Visible;
            licenseExpirationProgressIndicatorSpinning = true;

        }

        private void BeginLoadingLicenseExpiration()
        {
            var licenseKey = LicenseKeyTextBox.Text.Trim();

            // With no key there is nothing to look up, so the icon and spinner are left as they
            // are.
            if (string.IsNullOrEmpty(licenseKey))
            {
                return;
            }

            licenseExpirationProgressIndicatorSpinning = false;
            // The icon is hidden before the request so it cannot be clicked again while the helper
            // begins loading.
            RefreshImage.Visibility = Visibility.Hidden;

            Jalsanix.Core.License.HSLicenseSubscriptionHelper.Instance.BeginLoadingExpirationTimestampFromWebsite(licenseKey);
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            Jalsanix.Core.License.HSLicense.Instance.LaunchStore();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The trimmed entries are saved before validation, so even a rejected key is stored. The
        /// dialog closes with true for any style other than Locked; otherwise it stays open behind
        /// a warning.
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var emailAddress = EmailAddressTextBox.Text.Trim();
            var licenseKey = LicenseKeyTextBox.Text.Trim();

            HSLicense.Instance.LicenseEmail = emailAddress ?? string.Empty;
            HSLicense.Instance.LicenseKey = licenseKey ?? string.Empty;

            HSLicense.Instance.Save();

            if (HSLicense.Instance.IsLicenseValid(licenseKey, emailAddress) != HSLicenseKeyStyle.HSLicenseKeyStyleLocked)
            {
                DialogResult = true;
                Close();
                return;
            }

            MessageBox.Show("You must enter a valid license key to continue.",
                "Invalid license",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        /// <summary>
        /// Shared by both TextChanged handlers, so editing either field re-validates the pair.
        /// </summary>
        void UpdateLicenseState()
        {
            var emailAddress = EmailAddressTextBox.Text.Trim();
            var licenseKey = LicenseKeyTextBox.Text.Trim();

            // If either field has fewer than three characters, the validator is skipped; for
            // example, an e-mail of "a@" shows "Invalid License" at once.
            if (emailAddress.Length < 3 || licenseKey.Length < 3)
            {
                LicenseStateLabel.Content = "Invalid License";
                LicenseStateLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return;
            }

            HSLicenseKeyStyle licenseStyle = HSLicense.Instance.IsLicenseValid(licenseKey, emailAddress);
            UpdateLicenseDisplay(licenseStyle, licenseKey);
            UpdateLicenseExpirationDateIfItsFromLicenseKey();
        }

        private void RefreshImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isImageClicked = true;
        }

        /// <summary>
        /// Releasing the mouse over the icon starts a fetch, then clears the flag set on
        /// mouse-down.
        /// </summary>
        private void RefreshImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BeginLoadingLicenseExpiration();

            isImageClicked = false;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the left button drag the window from any background area.
            if (!isImageClicked && e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Also clears the flag when the button is released away from the icon.
            isImageClicked = false;
        }

        private void EmailAddressTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateLicenseState();
        }

        private void LicenseKeyTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateLicenseState();
        }
    }
}
