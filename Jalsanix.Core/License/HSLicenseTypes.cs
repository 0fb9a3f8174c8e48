namespace Jalsanix.Core.License
{
    public delegate void ExpirationDateChangedDelegate();
    public delegate void ExpirationDateStartedLoadingDelegate();
    public enum HSLicenseKeyStyle
    {
        /**
         * We were unable to check the key, must be a key our server is not aware of.
         Locked style license keys will not have an email address, and will not update
         */
        HSLicenseKeyStyleLocked,
        
        /**
         * This license key is one-per person, no matter where it is used.  It uses the email address
         to identify the user, and must be activated by an Internet connection.  A single seat
         can never become another seat and can never move to another machine.
         */
        HSLicenseKeyStyleSinglePurchase,
        
        /**
         * This license key will charge monthly to the email address.  It uses the email address
         to identify the user, and must be activated by an Internet connection.  A single seat
         can never become another seat and can never move to another machine.
         */
        HSLicenseKeyStyleSingleSubscription,
    };
    
    public enum HSLicenseType
    {
        /**
         * If the license was purchased from the Mac Appstore.
         */
        HSLicenseTypeAppStore = 1 << 1,
        
        /**
         * If the license was purchased from our website.
         */
        HSLicenseTypeWebsite = 1 << 2,
        
        /**
         * If the license was purchased from Setapp.
         */
        HSLicenseTypeSetapp = 1 << 3,
        
        /**
         * If the license is some other unknown type.
         */
        HSLicenseTypeLocked = 1 << 4,
        
        /**
         * If the license is (essentially) not a purchased license.
         */
        HSLicenseTypeUnlocked = 1 << 5
    };
    
    public enum HSLicenseExpirationDateType
    {
        /**
         * The expiration date was determined using information from the license key.
         */
        HSLicenseExpirationDateTypeFromLicenseKey,
        
        /**
         * We loaded the expiration date from our cache.
         */
        HSLicenseExpirationDateTypeFromCache,
        
        /**
         * We loaded the expiration date from our server.
         */
        HSLicenseExpirationDateTypeFromWebsite,

        /**
         * A fixed date that gets no grace period.
         */
        HSLicenseExpirationDateTypeLocked,

        /**
         * Not yet confirmed by our server: the date comes from the license key alone.
         */
        HSLicenseExpirationDateTypeUnknown = HSLicenseExpirationDateTypeFromLicenseKey,

        /**
         * Confirmed earlier and kept in our cache.
         */
        HSLicenseExpirationDateTypeTrusted = HSLicenseExpirationDateTypeFromCache,

        /**
         * Confirmed by our server.
         */
        HSLicenseExpirationDateTypeValidated = HSLicenseExpirationDateTypeFromWebsite
    };

}
