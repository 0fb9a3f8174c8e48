/*
 * Help > About: the program's name and version, and who makes it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Jalsanix.Core;
using Jalsanix.Core.UI.Controls;

namespace SQLPro.Core.UI
{
    /// <summary>
    /// Interaction logic for SQLProAboutWindow.xaml
    /// </summary>
    public partial class SQLProAboutWindow : HSCustomWindow
    {
        public SQLProAboutWindow()
        {
            InitializeComponent();

            // GetEntryAssembly can return null, for example when the entry point is not managed
            // code, so the assembly holding this window then supplies the version and company.
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            this.ApplicationImage.Source = Application.Current.Resources["AppIcon512x512"] as ImageSource;
            this.ApplicationNameTextBlock.Text = AppHelper.AppName;
            this.VersionTextBlock.Text = string.Format("Version {0}", assembly.GetName().Version);
            this.CopyrightTextBlock.Text = string.Format("\u00a9 {0}", assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
