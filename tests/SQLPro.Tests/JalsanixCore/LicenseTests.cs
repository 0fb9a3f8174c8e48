/*
 * Exercises the trial and licence checks against the licence file in the settings folder. Launch
 * mimics a program start: it reads Instance, builds a separate HSLicense through its non-public
 * constructor and initializes it with a 15-day trial. SetFirstLaunch decrypts the file with the
 * key read by reflection, moves FirstLaunch back by a number of days and writes the file back
 * encrypted. Both tests use the same file, so only the first test's deletion gives a known
 * starting state.
 */
using System;
using System.IO;
using System.Reflection;
using Jalsanix.Core.Business;
using Jalsanix.Core.License;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class LicenseTests
    {
        private static readonly string LicenseFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLPro", "License.json");

        /// <summary>
        /// Read from a private static field so the test decrypts and rewrites the file with the
        /// same key the class uses.
        /// </summary>
        private static readonly string EncryptionKey = (string)typeof(HSLicense)
            .GetField("HSLicenseEncryptionKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // Each launch of the program makes one HSLicense, which loads the licence file, and
        // initializes it with the program's secrets (here made-up ones).
        private static HSLicense Launch()
        {
            // Instance is read and discarded so that it is created before the separate instance
            // built below.
            _ = HSLicense.Instance;
            var license = (HSLicense)Activator.CreateInstance(typeof(HSLicense), true);
            license.InitializeWithLicenseSecret("lifetime secret", "subscription secret", "https://store.example/", 15, HSLicenseType.HSLicenseTypeWebsite);
            return license;
        }

        private static void SetFirstLaunch(int daysAgo)
        {
            JObject settings = JObject.Parse(SecureJSON.StringFromSecureJSON(HSFile.ReadAllTextRetryOnLocked(LicenseFile, 5), EncryptionKey));
            // Stored as a UTC date in yyyy-MM-dd form, so moving it back 4 days leaves a 15-day
            // trial with 11 days.
            settings["FirstLaunch"] = DateTime.UtcNow.AddDays(-daysAgo).ToString("yyyy-MM-dd");
            HSFile.WriteAllTextRetryOnLocked(LicenseFile, SecureJSON.StringToSecureJSON(settings.ToString(), EncryptionKey), 5);
        }

        [Fact]
        public void TrialCountsDownFromTheFirstLaunchAndKeepsTheEnteredKey()
        {
            // With no file, this launch counts as the first one and gets all 15 days.
            File.Delete(LicenseFile);
            HSLicense first = Launch();
            Assert.Equal(15, first.DaysLeft);
            first.LicenseEmail = "user@example.com";
            first.LicenseKey = "WIN-ABCDEF-ABCDEF";
            // Writes the email and key, which the next launch must read back from the file.
            first.Save();

            SetFirstLaunch(4);
            HSLicense later = Launch();
            Assert.Equal(11, later.DaysLeft);
            Assert.Equal("user@example.com", later.LicenseEmail);
            Assert.Equal("WIN-ABCDEF-ABCDEF", later.LicenseKey);

            // The main window's gate: no trial left and no active licence ends the program.
            SetFirstLaunch(15);
            HSLicense expired = Launch();
            // After 15 days DaysLeft is at most zero, and the key entered above does not make the
            // licence active either.
            Assert.True(expired.DaysLeft <= 0 && !expired.IsLicenseActive);
        }

        /// <summary>
        /// Every pairing must leave the licence inactive; the last repeats the first key with an
        /// email that has no dot after the @.
        /// </summary>
        [Theory]
        [InlineData("user@example.com", "WIN-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF")]
        [InlineData("user@example.com", "S1-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCD")]
        [InlineData("user@example.com", "S2-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCD")]
        [InlineData("user@example", "WIN-ABCDEF-ABCDEF-ABCDEF-ABCDEF-ABCDEF")]
        public void WrongKeyIsRefused(string email, string key)
        {
            HSLicense license = Launch();
            license.LicenseEmail = email;
            license.LicenseKey = key;

            Assert.False(license.IsLicenseActive);
        }
    }
}
