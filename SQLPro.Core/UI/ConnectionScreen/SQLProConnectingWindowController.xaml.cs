/*
 * A window whose code-behind only handles the close button, which sets the dialog result to false
 * and closes the window, so a caller waiting on ShowDialog gets false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SQLPro.Core.UI.ConnectionScreen
{
	/// <summary>
	/// Interaction logic for SQLProConnectingWindowController.xaml
	/// </summary>
	public partial class SQLProConnectingWindowController : Window
    {
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public SQLProConnectingWindowController()
		{
			InitializeComponent();
		}

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
