/*
 * Wraps a store-based in-app purchase helper in a process-wide singleton that tracks whether a
 * subscription is licensed and raises an event on the UI thread when that changes.
 * InitializeWithIAPIds is meant to be called once: it creates the underlying helper and starts two
 * long-running tasks, one registering the purchase ids and one reading the license state. The same
 * refresh also runs whenever the store helper reports a license change, through a handler attached
 * in the private constructor.
 */
using System;
using System.Threading.Tasks;
using Jalsanix.UWP;

namespace Jalsanix.Core.License
{
    public class HSIAPSubscriptionHelper
    {
        #region Members

        private static readonly HSIAPSubscriptionHelper instance;

        private UWPSubscriptionHelper subscriptionHelper;
        private string[] iapIds;

        private bool hasPurchasedSubscription;

        #endregion Members

        #region Singleton
        static HSIAPSubscriptionHelper()
        {
            instance = new HSIAPSubscriptionHelper();
        }

        private HSIAPSubscriptionHelper()
        {
            // The handler is attached to a static event once, when the static constructor builds
            // the single instance, so license changes are picked up even before initialization.
            UWPSubscriptionHelper.OnLicenseChanged += (sender, arg) =>
            {
                UpdateSubscribedState();
                RaiseSubscriptionChanged();
            };
        }

        public static HSIAPSubscriptionHelper Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion Singleton

        public void InitializeWithIAPIds(string[] iapIds)
        {
            #region Validation
            // The stored ids double as the initialized flag: once a non-null array has been
            // stored, any further call throws.
            if (this.iapIds != null)
            {
                throw new ArgumentOutOfRangeException("subscriptionId",
                                                   "InitializeWithSubscriptionId may only be called once per lifetime of an application.");
            }
            #endregion Validation

            this.iapIds = iapIds;

            subscriptionHelper = new UWPSubscriptionHelper(this.iapIds);

            // The two tasks run independently with no fixed order between them; their failures are
            // logged as warnings and not rethrown.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    InitializeIAPs();
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("Failed to Get IAPs.", e);
                }

            }, TaskCreationOptions.LongRunning);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    UpdateSubscribedState();

                    RaiseSubscriptionChanged();
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("Failed to UpdateSubscribedState.", e);
                }
            }, TaskCreationOptions.LongRunning);
        }

        #region Events

        public event EventHandler OnSubscriptionChanged;

        private void RaiseSubscriptionChanged()
        {
            // Managed thread id 1 is treated as the UI thread; a call from any other thread
            // re-posts itself through the application dispatcher so handlers run there.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != 1)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    RaiseSubscriptionChanged();
                }));

                return;
            }
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler handler = OnSubscriptionChanged;
            if (handler != null)
            {
                handler(typeof(HSIAPSubscriptionHelper), System.EventArgs.Empty);
            }
        }
        #endregion Events

        /// <summary>
        /// The field is assigned only when the awaited license check completes.
        /// </summary>
        private async void UpdateSubscribedState()
        {
            hasPurchasedSubscription = await UWPSubscriptionHelper.IsLicensed();
        }

        private async void InitializeIAPs()
        {
            await UWPSubscriptionHelper.InitializeIAPs(iapIds);
        }

        public bool HasPurchasedSubscription
        {
            get { return hasPurchasedSubscription; }
        }

        /// <summary>
        /// Shows the purchase prompt for one id, owned by the given window handle;
        /// subscriptionHelper exists only after InitializeWithIAPIds has run.
        /// </summary>
        public async void PromptToSubscribe(System.IntPtr parentWindow, string iapId)
        {
            await subscriptionHelper.PromptUserToPurchaseAsync(parentWindow, iapId);
        }
    }
}
