/*
 * Holds one purchasable add-on as shown to users: title, price text, trial length, store id and
 * plan kind, with id and kind fixed once built.
 */
using Windows.ApplicationModel.Store;
using Windows.Services.Store;

namespace Jalsanix.UWP {
    public class WindowsAppStoreIAP
    {
        public string Title { get; set; }

        public string PriceDisplay { get; set; }

        public uint TrialLength { get; set; } = 0;
        public string IAPId { get; private set; }
        public WindowsAppStoreIAPType IAPType { get; private set; }

        public WindowsAppStoreIAP(string title, string priceDisplay, uint trialLength, string iapId, WindowsAppStoreIAPType iapType) {
            this.Title = title;
            this.PriceDisplay = priceDisplay;
            this.TrialLength = trialLength;
            this.IAPId = iapId;
            this.IAPType = iapType;
        }
    }

    /// <summary>
    /// InitializeIAPs sets the kind from the offer token, with Lifetime as the default.
    /// </summary>
    public enum WindowsAppStoreIAPType {
        Monthly,
        Yearly,
        Lifetime,
    }
}
