using System.Collections.Generic;
using System.Windows;
using Jalsanix.Core;
using Jalsanix.Core.License;
using SQLPro.Core.Business;
using SQLPro.Core.Preferences;
using SQLPro.Core.UI;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.MSSQLCore.Business;
using SQLPro.PostgresCore.Business;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro
{
    /// <summary>
    /// The start: logging, the saved theme, the licence and Store purchases, the three database
    /// kinds, then the main window, which runs the trial/licence gate and the connection screen.
    /// </summary>
    public partial class App : Application
    {
        private const string LifetimeLicenseSecret = "LIFETIME_LICENSE_SECRET_PLACEHOLDER";
        private const string SubscriptionLicenseSecret = "SUBSCRIPTION_LICENSE_SECRET_PLACEHOLDER";
        private const string StoreURL = "https://www.vendor.example/store";
        private const uint DaysForTrial = 15;
        private static readonly string[] IAPIds = { "IAP_YEARLY_ID_PLACEHOLDER", "IAP_LIFETIME_ID_PLACEHOLDER" };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            HSLogHelper.Initialize();
            // No analytics service: events go to the log.
            HSLogHelper.SetLogBlock((eventName, eventDetails) =>
                HSLogHelper.LogInfo(eventDetails == null ? eventName : eventName + " " + string.Join(", ", eventDetails)));

            // Loading the preferences hands the saved theme to ApplicationPrefereces.
            ApplicationPrefereces.Instance.UpdateApplicationTheme(SQLProPreferences.Instance.ApplicationTheme);

            HSLicense.Instance.InitializeWithLicenseSecret(LifetimeLicenseSecret, SubscriptionLicenseSecret, StoreURL,
                DaysForTrial, HSLicenseType.HSLicenseTypeWebsite);
            HSIAPSubscriptionHelper.Instance.InitializeWithIAPIds(IAPIds);

            SQLProConnectionScreenWindowController.RegisterConnections(new List<SQLProConnectionRegistrationObject>
            {
                new MSSQLConnectionRegistationModel(),
                new PostgresConnectionRegistationModel(),
                new SnowflakeConnectionRegistationModel(),
            });

            // A path on the command line (a jump-list entry) opens in a query tab once the main window is ready.
            MainWindow = new SQLProMainWindow() { FileToOpen = e.Args.Length > 0 ? e.Args[0] : null };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SQLProDatabaseConnectionPool.ReleaseAllConnections();
            base.OnExit(e);
        }
    }
}
