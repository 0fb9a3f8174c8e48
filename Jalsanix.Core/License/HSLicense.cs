/*
 * Keeps the app's license state (first-launch date and build, license key, email and cached
 * expiration) in an encrypted JSON file under the user's application-data folder, and validates
 * keys against secrets supplied at startup. The lazily built singleton loads the file in its
 * constructor and writes it back when the first-launch data had to be reset.
 * InitializeWithLicenseSecret must run before any key check, because key generation throws until
 * then; it also starts a web lookup of the expiration date for a valid subscription key. Keys are
 * checked by rebuilding the expected key from an MD5 hash of email and secret and comparing the
 * dash-separated groups.
 */
using Jalsanix.Core.Business;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Jalsanix.Core.License
{
    public class HSLicense
    {

        //! Instance
        private static readonly Lazy<HSLicense> lazy = new Lazy<HSLicense>(() => new HSLicense());

        /// <summary>
        /// Gets the single instance of this class.
        /// </summary>
        public static HSLicense Instance { get { return lazy.Value; } }

        // License file
        private static string LicenseFilePath { get; set; }

        /// <summary>
        /// Set by InitializeWithLicenseSecret; lifetime keys hash against this secret, subscription
        /// keys against the next one plus a per-key salt.
        /// </summary>
        private string lifetimeLicenseSecret;
        private string subscriptionLicenseSecret;
        private string storeURL;

        /// <summary>
        /// The same constant is passed when decoding in LoadSettings and when encoding in Save.
        /// </summary>
        private const string HSLicenseEncryptionKey = "HSLicenseEncryptionKeyHSLicenseEncryptionKeyHSLicenseEncryptionKeyHSLicenseEncryptionKeyHSLicenseEncryptionKeyHSLicenseEncryptionKeyHSLicenseEncryptionKey";

        private HSLicenseType licenseType;
        /// <summary>
        /// Set only by InitializeWithLicenseSecret; LicenseForEmailAddress throws while it is
        /// false.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// If anything here throws, LicenseFilePath stays null and the failure is only logged, so
        /// type initialization itself does not fail.
        /// </summary>
        static HSLicense()
        {
            try
            {
                // The folder under ApplicationData is created if missing, and LicenseFilePath
                // names a JSON file inside it.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                          "SQLPro");

                // A failure creating the folder is only logged; the file path is still assigned
                // afterwards.
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("HSLicense failed to initialize SSHFingerprintsFilePath.", e);
                }
                LicenseFilePath = Path.Combine(folder, "License.json");
            }
            catch(Exception e)
            {
				HSLogHelper.LogWarning("HSLicense failed to initialize LicenseFilePath.", e);
            }
        }

        /// <summary>
        /// Loading here means the first access to Instance reads the file; Save runs only when Load
        /// had to reset the first-launch data.
        /// </summary>
        private HSLicense()
        {
            bool needsSave;
            // Load reports through needsSave whether FirstLaunch was set to now.
            Load(out needsSave);

            if (needsSave)
                Save();
        }

        /// <summary>
        /// This is the only place initialized becomes true, so it has to run before
        /// IsLicenseActive, IsLicenseValid or either subscription check.
        /// </summary>
        public void InitializeWithLicenseSecret(string lifetimeLicenseSecret, string subscriptionSecret, string storeURL, uint daysForTrial, HSLicenseType licenseType)
        {
            this.lifetimeLicenseSecret = lifetimeLicenseSecret;
            this.subscriptionLicenseSecret = subscriptionSecret;
            this.storeURL = storeURL;
            this.licenseType = licenseType;

            initialized = true;

            // Check our subscription so we can grab the expiration date if
            // applicable.
            if(!string.IsNullOrEmpty(LicenseKey) && !string.IsNullOrEmpty(LicenseEmail))
            {
                // V1 keys need the email and are tried first; V2 keys carry no email, and only a
                // key passing one of the two starts a background expiration lookup.
                var validLicense = CheckSubscriptionLicenseV1(LicenseKey, LicenseEmail);

                if (!validLicense) validLicense = CheckSubscriptionLicenseV2(LicenseKey);

                // Start updating the expirationDate for our subscription (if needed).
                if (validLicense)
                {
                    HSLicenseSubscriptionHelper.Instance.BeginLoadingExpirationTimestampFromWebsite(LicenseKey);
                }
            }
        }

        #region Public Properties
        /// <summary>
        /// Counts whole days since FirstLaunch and subtracts them from 15: after 3 days 10 hours
        /// Floor gives 3 and the result is 12, after 16 days it is 15 - 16 = -1, and a FirstLaunch
        /// in the future yields 0.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                // Should we start the trial?
                var endOfPossibleTrial =
                    FirstLaunch;

                // If we are still in the future return zero.
                if (endOfPossibleTrial > DateTime.UtcNow)
                    return 0;

                var remainingTime = DateTime.UtcNow - FirstLaunch;

                // Gives 15 from 15 days 23 hours
                // But 14 from 14 days 23 hours
                return (int)(15 - Math.Floor(remainingTime.TotalDays));
            }
        }

        /// <summary>
        /// Holds the entry assembly version that FirstLaunch belongs to; a version change resets
        /// FirstLaunch in Load.
        /// </summary>
        private string FirstLaunchBuild { get; set; }

        private DateTime FirstLaunch { get; set; }

        public string LicenseEmail { get; set; }

        public string LicenseKey { get; set; }
        public string LicenseExpiration { get; set; }
        #endregion Public Properties

        #region Get/Save Settings

        /// <summary>
        /// Does not write the file; Save must be called to persist the reset values, and
        /// LicenseExpiration is left as it is.
        /// </summary>
        public void SetDefaultSettings()
        {
            FirstLaunch = DateTime.UtcNow;
            LicenseEmail = string.Empty;
            LicenseKey = string.Empty;
        }

        /// <summary>
        /// A missing file, or JSON that deserializes to null, gives an empty dictionary; read,
        /// decode or parse errors propagate to the caller.
        /// </summary>
        private IDictionary<string, object> LoadSettings()
        {
            if (!File.Exists(LicenseFilePath))
            {
                // File doesn't exist. Return defaults.
                HSLogHelper.LogWarning("HSLicense:LoadSettings. No license file exists. Returning defaults.", null);
                return new Dictionary<string, object>();
            }

            // Values are typed dynamic, so what Load does with them is bound at run time.
            IDictionary<string, object> settings = JsonConvert.DeserializeObject<IDictionary<string, dynamic>>(
                                                    SecureJSON.StringFromSecureJSON(
                                                        HSFile.ReadAllTextRetryOnLocked(LicenseFilePath, 5), HSLicenseEncryptionKey)
                                                    ) as IDictionary<string, object>;

            return settings ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// needsSave becomes true whenever FirstLaunch is set to now: the stored date is missing or
        /// unparsable, or the stored build differs from the running entry assembly version.
        /// </summary>
        private void Load(out bool needsSave)
        {
            needsSave = false;
            IDictionary<string, dynamic> settings = LoadSettings();

            try
            {
                string version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

                if (settings.ContainsKey("FirstLaunch"))
                {
                    DateTime firstLaunch;
                    // TryParse reads the date-only text written by Save, so the restored value is
                    // midnight of that day.
                    if (DateTime.TryParse(settings["FirstLaunch"], out firstLaunch))
                        FirstLaunch = firstLaunch;
                    else
                    {
                        FirstLaunch = DateTime.UtcNow;
                        needsSave = true;
                    }
                }
                else
                {
                    FirstLaunch = DateTime.UtcNow;
                    needsSave = true;
                }

                if (settings.ContainsKey("FirstLaunchBuild"))
                    FirstLaunchBuild = settings["FirstLaunchBuild"];

                if (string.IsNullOrEmpty(FirstLaunchBuild) || !FirstLaunchBuild.Equals(version))
                {
                    FirstLaunchBuild = version;
                    FirstLaunch = DateTime.UtcNow;
                    needsSave = true;
                }

                // Keys absent from the file leave these properties untouched, which is null on a
                // fresh instance.
                if (settings.ContainsKey("LicenseKey"))
                    LicenseKey = settings["LicenseKey"] as string;
                if (settings.ContainsKey("LicenseEmail"))
                    LicenseEmail = settings["LicenseEmail"] as string;
                if (settings.ContainsKey("LicenseExpiration"))
                    LicenseExpiration = settings["LicenseExpiration"] as string;
            }
            catch (System.Exception e)
            {
                HSLogHelper.LogWarning("Unable to restore license.", e);
            }
        }

        public void Save()
        {
            // Note: We want to load all existing settings first (just in case)
            // others saved.
            try
            {
                // Re-reading the file before writing keeps entries this class does not manage;
                // only non-empty values overwrite, so an empty LicenseKey never clears a stored
                // one.
                IDictionary<string, object> settings = LoadSettings();
                // Only the date is kept, so time of day is lost: a FirstLaunch at 14:30 comes back
                // as midnight on the next Load.
                string firstLaunch = FirstLaunch.ToString("yyyy-MM-dd");
                if (!string.IsNullOrEmpty(firstLaunch))
                    settings["FirstLaunch"] = firstLaunch;
                if (!string.IsNullOrEmpty(FirstLaunchBuild))
                    settings["FirstLaunchBuild"] = FirstLaunchBuild;
                if (!string.IsNullOrEmpty(LicenseKey))
                    settings["LicenseKey"] = LicenseKey;
                if (!string.IsNullOrEmpty(LicenseEmail))
                    settings["LicenseEmail"] = LicenseEmail;
                if (!string.IsNullOrEmpty(LicenseExpiration))
                    settings["LicenseExpiration"] = LicenseExpiration;

                // Serialize first, then encode with the same key LoadSettings decodes with, then
                // write with the retrying helper using a count of 5.
                string jsonData = SecureJSON.StringToSecureJSON(JsonConvert.SerializeObject(settings), HSLicenseEncryptionKey);

                // Write the encrypted string
                HSFile.WriteAllTextRetryOnLocked(LicenseFilePath, jsonData, 5);
            }
            catch(Exception e)
            {
                // Failures are logged and swallowed, so callers get no signal that the file was
                // not written.
                HSLogHelper.LogWarningFormat("Failed to save license details. {0}.", e.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Verify if the current license is active (success means valid but doesn't
        /// indicate subscription expiry).
        /// </summary>
        public bool IsLicenseActive
        {
            get
            {

                if (string.IsNullOrEmpty(LicenseKey))
                    return false;

                // A blank email makes any key inactive, including V2 keys whose check ignores the
                // email.
                if (string.IsNullOrWhiteSpace(LicenseEmail)) return false;

                // Key matching needs InitializeWithLicenseSecret to have run, because the expected
                // key cannot be built before that.
                HSLicenseKeyStyle style = IsLicenseValid(LicenseKey, LicenseEmail);

                if (HSLicenseKeyStyle.HSLicenseKeyStyleLocked == style)
                    return false;

                // SinglePurchase license active; so return true;
                if (HSLicenseKeyStyle.HSLicenseKeyStyleSinglePurchase == style)
                    return true;

                // Is a subscription; check expiration time.
                if (HSLicenseKeyStyle.HSLicenseKeyStyleSingleSubscription == style)
                {
                    // The helper returns a memoized entry, built from the key itself or from the
                    // disk cache on first request and updated in place by any web lookup.
                    HSLicenseExpirationDate expirationDate = HSLicenseSubscriptionHelper.Instance.ExpirationTimestampForLicense(LicenseKey);

                    // expiration date might be zero if not yet loaded; or not required.
                    if (0 != expirationDate.ExpirationTimestamp)
                    {
                        // Now check our date
                        // Give 2 days grace for online subscription expiration checks.
                        uint expireDate = expirationDate.ExpirationTimestamp;
                        // Worked example: an expiration of 1,000,000 seconds becomes 1,172,800
                        // after adding two days (172,800 s); locked and lifetime dates are
                        // compared as stored.
                        if (HSLicenseExpirationDateType.HSLicenseExpirationDateTypeLocked != expirationDate.ExpirationDateType && !expirationDate.IsLifetime)
                        {
                            var dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(expirationDate.ExpirationTimestamp);
                            DateTime date = dateTimeOffset.UtcDateTime;
                            date = date.AddDays(2);
                            DateTimeOffset expire = date;
                            expireDate = (uint)expire.ToUnixTimeSeconds();
                        }
                        // Widened to long so it can be compared with the long returned by
                        // ToUnixTimeSeconds.
                        long expirationTimestamp = expireDate;

                        // If expiration date is later than now; we are active.
                        if (expirationTimestamp >= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Validates our email.
        /// </summary>
        /// <see cref="http://forums.asp.net/post/5040367.aspx"/>
        private static bool IsEmailValid(string email)
        {
            if (null == email || email.Length <= 3) return false;

            // Needs to have an @
            string[] splitArray = email.Split('@');

            if (2 != splitArray.Length) return false;

            splitArray = splitArray.Last().Split('.');

            // Can be more than 2 but can't be less
            if (splitArray.Length < 2) return false;

            return true;
        }

        private static string CalculateMD5Hash(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            // X2 writes each of the 16 digest bytes as two uppercase hex digits, giving 32
            // characters.
            for (int i = 0; i < hashBytes.Length; i++)
                sb.Append(hashBytes[i].ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Inserts dashes every pos characters.
        /// </summary>
        /// <see cref="https://stackoverflow.com/questions/10065118/c-sharp-inserting-a-character-into-a-string-every-n-characters"/>
        private static string Hyphenate(string str, int pos)
        {
            // Groups characters by index divided by pos and joins the groups with dashes; a
            // 32-character hash with pos 6 gives five groups of six and a final group of two.
            return string.Join("-",
                str.Select((c, i) => new { c, i })
                .GroupBy(x => x.i / pos)
         .Select(g => string.Join("", g.Select(x => x.c)))
                .ToArray());
        }

        /// <summary>
        /// Uri throws on a null string, so this needs storeURL from InitializeWithLicenseSecret.
        /// </summary>
        public void LaunchStore()
        {
            Jalsanix.UWP.Launcher.LaunchURL(new Uri(storeURL));
        }

        private string SubscriptionLicenseForEmailAddress(string inputEmail, string salt)
        {
            // The salt taken from the key is appended to the subscription secret, so each salt
            // yields a different expected key.
            var secret = string.Format("{0}{1}", subscriptionLicenseSecret, salt);
            return LicenseForEmailAddress(inputEmail, secret);
        }

        private string LicenseForEmailAddress(string inputEmail, string secret)
        {
            if (!initialized)
                throw new Exception("Licnese has not been initialzied.");

            // Trimming here and lower-casing below mean case and surrounding spaces in the email
            // do not change the key; the secret is used as given.
            inputEmail = inputEmail.Trim();

            // Generate an MD5 with our secret; the trimmed email; and our
            // subscription salt
            String calculatedLicense = Hyphenate(
                CalculateMD5Hash(
                string.Format("{0}{1}", inputEmail.ToLower(), secret)), 6);

            // We need to remove the last 6 characters and dash so the purchased
            // licenses can match.
            calculatedLicense = calculatedLicense.Substring(0, calculatedLicense.LastIndexOf('-'));

            return calculatedLicense.ToUpper();
        }

        /// <summary>
        /// This version is used for subscription; integration; and enterprise licenses.
        /// verifies the license has been purchased.
        /// </summary>
        private bool CheckSubscriptionLicenseV1(string inputLicense, string emailAddress)
        {
            // Upper-casing makes the prefix test and the comparison ignore the key's case,
            // matching the uppercase expected key.
            inputLicense = inputLicense.ToUpper();

            // We also have subscription codes which start with S1
            if (!inputLicense.StartsWith("S1"))
                return false;

            // A valid key splits into the prefix, five hash groups and the salt.
            var licenseArray = inputLicense.Split('-').ToList();

            // SubLicense licenses will have 7 - Licenses will have 6.
            if (7 != licenseArray.Count) return false;

            // Remove the leading S1; as it is our subscription identifier.
            licenseArray.RemoveAt(0);

            // Grab the last object which is our app's salt.
            var salt = licenseArray.Last();

            // Remove our salt so we can compare the cdKeys.
            licenseArray.RemoveAt(licenseArray.Count - 1);

            string validationString = SubscriptionLicenseForEmailAddress(emailAddress, salt);

            if (string.IsNullOrEmpty(validationString)) return false;

            string keyToCompare = string.Join("-", licenseArray);

            // Both sides are upper case at this point, so the ordinal comparison does not depend
            // on how the user typed the key.
            if (!validationString.Equals(keyToCompare)) return false;

            return true;
        }

        /// <summary>
        /// Verify the license without an email.
        /// </summary>
        public bool CheckSubscriptionLicenseV2(string inputLicense)
        {
            inputLicense = inputLicense.ToUpper();

            // S2 keys hash an empty email and WINLT keys hash a fixed text, so neither depends on
            // the user's email; both use the same seven-group layout as V1.
            if (!inputLicense.StartsWith("S2") && !inputLicense.StartsWith("WINLT")) return false;

            var licenseArray = inputLicense.Split('-').ToList();

            // SubLicense licenses will have 7 - Licenses will have 6.
            if (7 != licenseArray.Count) return false;

            // Remove the leading S2 or WINLT; as these are our subscription identifiers.
            licenseArray.RemoveAt(0);

            // Grab the last object which is our app's salt.
            var salt = licenseArray.Last();

            // Remove our salt so we can compare the cdKeys.
            licenseArray.RemoveAt(licenseArray.Count - 1);

            string validationString = string.Empty;

            if (inputLicense.StartsWith("S2"))
            {
                validationString = SubscriptionLicenseForEmailAddress(string.Empty, salt);
            }
            else if(inputLicense.StartsWith("WINLT"))
            {
                // The fixed text takes the place of an email, so every WINLT key is checked
                // against the same input plus its own salt.
                validationString = SubscriptionLicenseForEmailAddress("lifetime-windows", salt);
            }

            if (string.IsNullOrEmpty(validationString)) return false;

            string keyToCompare = string.Join("-", licenseArray);

            if (!validationString.Equals(keyToCompare)) return false;

            return true;
        }


        /// <summary>
        /// Checks in order: an invalid email locks; the lifetime key, alone or after a WIN- prefix,
        /// is a single purchase; then the V1 and V2 subscription forms; anything else locks. The
        /// lifetime comparison is case-sensitive, unlike the subscription checks.
        /// </summary>
        public HSLicenseKeyStyle IsLicenseValid(string licenseKey, string emailAddress)
        {
            // A null key becomes empty so the comparisons and the ToUpper calls in the
            // subscription checks do not throw.
            licenseKey = licenseKey ?? string.Empty;

            if (!IsEmailValid(emailAddress))
                return HSLicenseKeyStyle.HSLicenseKeyStyleLocked;

            string keyToCompare = LicenseForEmailAddress(emailAddress, lifetimeLicenseSecret);

            if (keyToCompare.Equals(licenseKey))
                return HSLicenseKeyStyle.HSLicenseKeyStyleSinglePurchase;

            if (string.Format("WIN-{0}", keyToCompare).Equals(licenseKey))
                return HSLicenseKeyStyle.HSLicenseKeyStyleSinglePurchase;

            // We also have subscription codes which start with S1
            if (CheckSubscriptionLicenseV1(licenseKey, emailAddress))
                return HSLicenseKeyStyle.HSLicenseKeyStyleSingleSubscription;

            if (CheckSubscriptionLicenseV2(licenseKey))
                return HSLicenseKeyStyle.HSLicenseKeyStyleSingleSubscription;

            return HSLicenseKeyStyle.HSLicenseKeyStyleLocked;
        }
    }
}
