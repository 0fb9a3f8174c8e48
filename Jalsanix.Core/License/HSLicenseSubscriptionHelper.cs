/*
 * Resolves subscription expiration dates for license keys from three sources: the last group of
 * the key, a timestamp cached encrypted in the license file, and an online lookup.
 * ExpirationTimestampForLicense builds and memoizes one entry per key, while
 * BeginLoadingExpirationTimestampFromWebsite fetches on a background thread, stores a non-zero
 * result in the disk cache and the in-memory entry, then raises OnExpirationDateChanged on the
 * main thread. A static list of keys being looked up keeps a second lookup for the same key from
 * starting while one is running.
 */
using Jalsanix.Core.Business;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Jalsanix.Core.License
{
    public class HSLicenseSubscriptionHelper
    {
        private const string kSQLProLicenseExpirationKey = "com.jalsanix.licenseExpirationCache";

        private static readonly Lazy<HSLicenseSubscriptionHelper> lazy = new Lazy<HSLicenseSubscriptionHelper>(() => new HSLicenseSubscriptionHelper());

        public static HSLicenseSubscriptionHelper Instance { get { return lazy.Value; } }

        #region Private Members

        // In databases whose license key does not include expiration date; we cache the value so we can use
        // during each cycle.
        private Dictionary<string, HSLicenseExpirationDate> expirationLookup = new Dictionary<string, HSLicenseExpirationDate>();

        private object lockObject = new object();

        /// <summary>
        /// Static, so in-flight tracking is shared across the process; a key is added when a lookup
        /// starts and removed in the main-thread callback.
        /// </summary>
        private static List<string> lookingUpArray = new List<string>();

        #endregion

        private HSLicenseSubscriptionHelper()
        {
        }

        public event ExpirationDateStartedLoadingDelegate OnExpirationDateStartedLoading;
        public event ExpirationDateChangedDelegate OnExpirationDateChanged;

        /// <summary>
        /// A memoized entry is returned as is; otherwise the key's own date is decoded, stored, and
        /// replaced by any non-zero cached timestamp, which marks it FromCache. The cached value is
        /// the single LicenseExpiration held by the license file.
        /// </summary>
        public HSLicenseExpirationDate ExpirationTimestampForLicense(string licenseKey)
        {
            HSLicenseExpirationDate info = null;

            lock (lockObject)
            {
                // First lookup from our expiration; if nothing found go to
                // our cache/badge activation code mapping.
                if (expirationLookup.ContainsKey(licenseKey))
                    info = expirationLookup[licenseKey];

                // For licenses which do not contain an expiration timestamp; attempt to grab it from our
                // cache so we can see if it has expired.
                if (null == info)
                {
                    info = ExpirationDateFromLicenseKey(licenseKey);
                    expirationLookup[licenseKey] = info;

                    // Set to false for testing; set to true otherwise.
                    bool loadStoredExpireFromDiskFirst = true;

                    if (loadStoredExpireFromDiskFirst)
                    {
                        uint expirationTimestampFromCache = ExpirationTimestampFromCache(licenseKey);

                        if (0 != expirationTimestampFromCache)
                        {
                            info.ExpirationTimestamp = expirationTimestampFromCache;
                            info.ExpirationDateType = HSLicenseExpirationDateType.HSLicenseExpirationDateTypeFromCache;
                        }
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Only a key starting with WINLT- in exactly that case, and also passing the V2 check,
        /// counts; that check needs HSLicense to be initialized.
        /// </summary>
        public static bool IsLicenseLifetime(string licenseKey)
        {
            if (!licenseKey.StartsWith("WINLT-")) return false;

            // We need to make sure the license is valid
            return HSLicense.Instance.CheckSubscriptionLicenseV2(licenseKey);
        }

        /// <summary>
        /// Decodes the last dash group as a base-36 timestamp; a key ending in a dash, or an empty
        /// key, gives a zero timestamp instead.
        /// </summary>
        public static HSLicenseExpirationDate ExpirationDateFromLicenseKey(string licenseKey)
        {
            string expireCode = licenseKey.Split('-').LastOrDefault();

            bool isLifetime = IsLicenseLifetime(licenseKey);

            if (string.IsNullOrWhiteSpace(expireCode))
                return new HSLicenseExpirationDate(0, HSLicenseExpirationDateType.HSLicenseExpirationDateTypeFromLicenseKey, isLifetime);

            return new HSLicenseExpirationDate((uint)Base36.Decode(expireCode),
                                               HSLicenseExpirationDateType.HSLicenseExpirationDateTypeFromLicenseKey, isLifetime);
        }

        /// <summary>
        /// Maps the app identifier's prefix to the product id sent to the licensing service; an
        /// unrecognised identifier throws, and because this is read before the request's try block
        /// the exception reaches the caller.
        /// </summary>
        public static string ProductId
        {
            get
            {
                string appIdentifier = AppHelper.AppIdentifier;

                if (appIdentifier.StartsWith("SQLPro Studio"))
                    return "com.jalsanix.osx.sqlprostudio";

                if (appIdentifier.StartsWith("SQLPro for MSSQL"))
                    return "com.jalsanix.osx.tinysqlstudio";

                if (appIdentifier.StartsWith("SQLPro for MySQL"))
                    return "com.jalsanix.osx.mysql";

                if (appIdentifier.StartsWith("SQLPro for Snowflake"))
                    return "com.jalsanix.macos.sqlpro-for-snowflake";

                if (appIdentifier.StartsWith("SQLPro for Postgres"))
                    return "com.jalsanix.osx.SQLProPostgres";

                throw new Exception("Invalid ProductId");
            }
        }

        /// <summary>
        /// Returns early for an empty key or a key already being looked up; otherwise raises
        /// OnExpirationDateStartedLoading on the calling thread and continues on a background
        /// thread.
        /// </summary>
        public void BeginLoadingExpirationTimestampFromWebsite(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
                return;

            lock (lookingUpArray)
            {
                if (lookingUpArray.Contains(licenseKey)) return;

                lookingUpArray.Add(licenseKey);
            }

            // Call our expiration date did start loading delegate if implemented.
            if (null != OnExpirationDateStartedLoading)
                OnExpirationDateStartedLoading();

            Jalsanix.Core.Threading.HSThread.RunOnBackgroundThread(() =>
            {
                string errorMessage = string.Empty;
                uint expirationTimestamp = LookupExpirationDateForLicenseKey(licenseKey, ref errorMessage);

                // Save it to cache.
                if (0 != expirationTimestamp)
                {
                    SaveExpirationTimestampToCache(expirationTimestamp, licenseKey);

                    // Do not call expiration date changed as the UI should be updated as we
                    // are going to change it; to prevent flickering.

                    lock (expirationLookup)
                    {
                        HSLicenseExpirationDate info = null;

                        // First lookup from our expiration; if nothing found go to
                        // our cache/badge activation code mapping.
                        if (expirationLookup.ContainsKey(licenseKey))
                            info = expirationLookup[licenseKey];

                        // If nobody has requested this key yet, the entry is created here, so a
                        // later ExpirationTimestampForLicense call returns the web value without
                        // reading the disk cache.
                        if (null == info)
                        {
                            bool isLifetime = IsLicenseLifetime(licenseKey);
                            info = new HSLicenseExpirationDate(expirationTimestamp,
                                                               HSLicenseExpirationDateType.HSLicenseExpirationDateTypeFromWebsite, isLifetime);

                            expirationLookup[licenseKey] = info;
                        }

                        info.ExpirationDateType = HSLicenseExpirationDateType.HSLicenseExpirationDateTypeFromWebsite;
                        info.ExpirationTimestamp = expirationTimestamp;
                    }
                }

                // Call back to main thread and call our expiration date changed delegate if
                // implemented.
                Jalsanix.Core.Threading.HSThread.RunOnMainThread(new Action(() =>
                {
                    if (null != OnExpirationDateChanged)
                        OnExpirationDateChanged();

                    // The key is removed only after the event, so a request made while handlers
                    // run is still ignored as a duplicate.
                    lock (lookingUpArray)
                    {
                        lookingUpArray.Remove(licenseKey);
                    }
                }));
            });
        }

        /// <summary>
        /// Returns the service's expires field as Unix seconds, or 0 when the download throws or
        /// returns an empty body; a body that is not JSON, or lacks expires, throws from here.
        /// </summary>
        public static uint LookupExpirationDateForLicenseKey(string licenseKey, ref string errorMessage)
        {
            errorMessage = string.Empty;

            string URLString = string.Format("https://licensing.example/checkLicense.php?&productId={0}&licenseKey={1}",
                                             ProductId,
                                             licenseKey);
            Uri URL = new Uri(URLString);

            string responseString = string.Empty;

            try
            {
                using (var webClient = new System.Net.WebClient())
                {
                    responseString = webClient.DownloadString(URL);
                }
            }
            catch (Exception e)
            {
                HSLogHelper.LogError("Failed to get expirationDate.", e);

                return 0;
            }

            if (0 == responseString.Length) return 0;

            Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Parse(responseString);

            return ((uint)data["expires"]);
        }
        #region Mac Keychain Helper

        /// <summary>
        /// Encrypts with Windows DPAPI and returns base64; an empty entropy string becomes an empty
        /// byte array, not null.
        /// </summary>
        private static string Protect(string stringToEncrypt, string optionalEntropy, DataProtectionScope scope)
        {
            // encrypt
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(stringToEncrypt),
                optionalEntropy != null ? Encoding.UTF8.GetBytes(optionalEntropy) : null,
                scope));
        }

        /// <summary>
        /// Reverses Protect; the same entropy and scope must be passed, or ProtectedData.Unprotect
        /// throws a CryptographicException.
        /// </summary>
        private static string Unprotect(string encryptedString, string optionalEntropy, DataProtectionScope scope)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedString),
                optionalEntropy != null ? Encoding.UTF8.GetBytes(optionalEntropy) : null,
                scope));
        }
        #endregion Mac Keychain Helper

        /// <summary>
        /// LocalMachine scope means any account on the same machine can decrypt the value; it goes
        /// into HSLicense.LicenseExpiration and is written out through Save.
        /// </summary>
        private void SaveExpirationTimestampToCache(uint expirationTimestamp, string licenseKey)
        {
            if (0 == expirationTimestamp) return;

            if (string.IsNullOrEmpty(licenseKey)) return;

            string encrypted = Protect(expirationTimestamp.ToString(),
                                string.Empty,
                                DataProtectionScope.LocalMachine);

            HSLicense.Instance.LicenseExpiration = encrypted;
            HSLicense.Instance.Save();
        }

        /// <summary>
        /// Returns 0 when nothing is cached; a value that fails to decrypt or to parse as a uint
        /// throws to ExpirationTimestampForLicense.
        /// </summary>
        private uint ExpirationTimestampFromCache(string licenseKey)
        {
            string expireTimestampString = HSLicense.Instance.LicenseExpiration;
            if (string.IsNullOrEmpty(expireTimestampString)) return 0;

            return uint.Parse(Unprotect(expireTimestampString,
                                               string.Empty,
                                               DataProtectionScope.LocalMachine));
        }
    }
}
