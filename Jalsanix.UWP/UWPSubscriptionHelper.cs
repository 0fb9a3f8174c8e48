/*
 * Loads Store add-on listings into a shared static list, checks add-on licenses and starts
 * purchases through the default StoreContext. InitializeIAPs keeps querying the Store until one
 * query maps without error, then publishes the mapped list through the static IAPs property.
 * Instances hold a set of add-on ids that serve as the default purchase target and as prefixes for
 * license matching. A purchase that succeeds or was already made raises the static
 * OnLicenseChanged event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalsanix.UWP;
using Windows.Services.Store;

namespace Jalsanix.UWP {
    public class UWPSubscriptionHelper {
        public static event EventHandler OnLicenseChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber leaving between the null check
        /// and the call cannot cause a null call; the sender is the type because the event is
        /// static.
        /// </summary>
        private static void RaiseLicenseChanged() {
            var handler = OnLicenseChanged;
            if (handler != null)
                handler(typeof(UWPSubscriptionHelper), EventArgs.Empty);
        }

        /// <summary>
        /// The last entry is the purchase fallback, and every entry is matched as a prefix of
        /// license SKU ids.
        /// </summary>
        private string[] iapIds;

        static UWPSubscriptionHelper() {
        }

        private static void LicenseInformation_LicenseChanged() {
            RaiseLicenseChanged();
        }

        public UWPSubscriptionHelper(string[] iapIds) {
            this.iapIds = iapIds;
        }

        /// <summary>
        /// Stays null until InitializeIAPs maps one query successfully; once it is set, later calls
        /// return at once.
        /// </summary>
        public static List <WindowsAppStoreIAP> IAPs {
            get;
            private set;
        }
        /// <summary>
        /// There is no wait before the first pass, because iaps is still null then. Each retry
        /// after an extended error or an exception waits 250 ms for its first ten waits (tryCount 0
        /// to 9) and 10 s after that, and the loop repeats for as long as IAPs stays null.
        /// </summary>
        public static async Task InitializeIAPs(string[] iapsIds) {

            // Do not let any issue bubble up to be blank.
            List<WindowsAppStoreIAP> iaps = null;
            int tryCount = 0;

            while (IAPs == null) {
                // Sleep
                if (null != iaps) {

                    // Failed several times wait 10 seconds each wait; Not 250 ms each wait
                    if (tryCount++ < 10)
                        Thread.Sleep(TimeSpan.FromMilliseconds(250));
                    else
                        Thread.Sleep(TimeSpan.FromSeconds(10));
                }

                // Get IAP List
                iaps = new List<WindowsAppStoreIAP>();

                try {
                    StoreContext context = GetStoreContext();

                    // Only these product kinds are returned for the given ids.
                    List<string> productKinds = new List<string> { "Durable", "Consumable", "UnmanagedConsumable" };

                    StoreProductQueryResult queryResult = await context.GetStoreProductsAsync(productKinds, iapsIds);

                    // continue goes back to the loop head, where iaps is now non-null, so the
                    // retry wait applies.
                    if (queryResult.ExtendedError != null) {
                        // Perhaps no internet as an example.
                        continue;
                    }

                    foreach (KeyValuePair<string, StoreProduct> item in queryResult.Products) {
                        StoreProduct product = item.Value;

                        // Subscriptions show the recurring price text, and Lifetime replaces it
                        // with the one-time price.
                        string priceDisplay = product.Price.FormattedRecurrencePrice;
                        uint trialLength = 7;
                        string title = string.Empty;
                        WindowsAppStoreIAPType windowsAppStoreIAPType = WindowsAppStoreIAPType.Lifetime;

                        // Kind comes from a case-insensitive search of the offer token. Yearly is
                        // tested first, so a token holding both words counts as Yearly, and a
                        // token with neither becomes Lifetime with trial length 0.
                        if (-1 != product.InAppOfferToken.IndexOf("yearly", StringComparison.OrdinalIgnoreCase)) {
                            title = "Yearly";
                            windowsAppStoreIAPType = WindowsAppStoreIAPType.Yearly;
                        }
                        else if (-1 != product.InAppOfferToken.IndexOf("monthly", StringComparison.OrdinalIgnoreCase)) {
                            title = "Monthly";
                            windowsAppStoreIAPType = WindowsAppStoreIAPType.Monthly;
                        }
                        else {
                            title = "Lifetime";
                            priceDisplay = product.Price.FormattedPrice;
                            trialLength = 0;
                            windowsAppStoreIAPType = WindowsAppStoreIAPType.Lifetime;
                        }

                        WindowsAppStoreIAP iap = new WindowsAppStoreIAP(title, priceDisplay, trialLength, product.StoreId, windowsAppStoreIAPType);
                        iaps.Add(iap);
                    }

                    // The list is published only after every product is mapped. An empty result
                    // still sets an empty list and ends the retries.
                    IAPs = iaps;
                    break;
                }
                catch (Exception) {
                    // Ignored
                }
            }
        }

        // This will return 'true' if any IAP is licensed.
        public static async Task<bool> IsLicensed() {
            // Any add-on license whose expiration is later than the current UTC time counts,
            // whatever its id. A failure of the license query yields false instead of throwing.
            try {
                StoreAppLicense appLicense = await UWPSubscriptionHelper.GetStoreContext().GetAppLicenseAsync();

                foreach (var kvp in appLicense.AddOnLicenses) {
                    StoreLicense license = kvp.Value;

                    bool isStillValid = ((license.ExpirationDate > DateTime.UtcNow));

                    if (isStillValid)
                        return true;
                }
            }
            catch(Exception) {
                // Ignored
                return false;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsLicensed, this needs a match to one of this instance's ids and an active flag,
        /// and query errors reach the caller.
        /// </summary>
        private async Task<bool> CheckIfUserHasSubscriptionAsync() {
            StoreAppLicense appLicense = await UWPSubscriptionHelper.GetStoreContext().GetAppLicenseAsync();

            // Work through each item to see if its licensed
            foreach (KeyValuePair<string, StoreLicense> kvp in appLicense.AddOnLicenses) {
                StoreLicense licenseInformation = kvp.Value;
                foreach(string iapId in iapIds) {
                    // The match is a prefix test, so an id matches every SKU id that begins with
                    // it.
                    if (licenseInformation.SkuStoreId.StartsWith(iapId) && licenseInformation.IsActive)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get our store context
        /// </summary>
        static StoreContext GetStoreContext() {
            return StoreContext.GetDefault();

        }
        public async Task PromptUserToPurchaseAsync(IntPtr windowHandle, string iapId) {
            if (string.IsNullOrEmpty(iapId)) {
                // A null or empty id falls back to the last constructor id; Last throws if that
                // array is empty.
                iapId = this.iapIds.Last();
            }

            StoreContext context = UWPSubscriptionHelper.GetStoreContext();
            

            // Idea copied from https://github.com/microsoft/WindowsAppSDK-Samples/blob/main/Samples/AppLifecycle/cs-winui-packaged/AppActivation/SampleWindow.xaml.cs#L867
            if(windowHandle == IntPtr.Zero)
                windowHandle = Process.GetCurrentProcess().MainWindowHandle;

            // The context must be tied to a window before RequestPurchaseAsync can show its dialog
            // from a desktop process.
            WinRT.Interop.InitializeWithWindow.Initialize(context, windowHandle);

            var result = await context.RequestPurchaseAsync(iapId);

            string extendedError = string.Empty;
            if (result.ExtendedError != null) {
                extendedError = result.ExtendedError.Message;
            }

            switch(result.Status) {
                // Success
                case StorePurchaseStatus.Succeeded:
                // Purchase was already made and not consumed
                case StorePurchaseStatus.AlreadyPurchased: {
                    // Listeners hear of the license change both for a new purchase and for an item
                    // already owned.
                    LicenseInformation_LicenseChanged();
                    break;
                }

                case StorePurchaseStatus.NetworkError:
                case StorePurchaseStatus.ServerError: {
                    // Network and server failures are thrown to the caller, preferring the Store's
                    // own error.
                    if (null != result.ExtendedError)
                        throw result.ExtendedError;
                    else
                        throw new Exception("Failed to contact store server.");
                }

                // "code": "-2147002640",
                // The operation was canceled.
                // This happens when user cancels dialog prompting them
                // to purchase the add-on.

                // Other error occurred.
                case StorePurchaseStatus.NotPurchased:
                // Cancellation and other non-purchase outcomes return quietly without raising the
                // event.
                default: {
                    break;
                }
            }
        }
    }
}
