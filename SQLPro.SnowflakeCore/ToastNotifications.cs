using System.Windows;

namespace SQLPro.SnowflakeCore
{
    /// <summary>
    /// Plain notices to the user.
    /// </summary>
    static class ToastNotifications
    {
        public static void PostSuccess(string message)
        {
            MessageBox.Show(message, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
