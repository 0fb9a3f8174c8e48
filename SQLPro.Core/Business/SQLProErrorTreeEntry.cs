/*
 * A leaf tree node shown in place of entries that failed to load. It shows a fixed label, and on
 * double click it opens a modal message box with the stored error text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core.UI;

namespace SQLPro.Core.Business
{
	public sealed class SQLProErrorTreeEntry : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails, ISQLProDatabaseTreeHasDoubleClick
	{
		private string errorMessage = string.Empty;

		public SQLProErrorTreeEntry(SQLProDBC dbc, string errorMessage) : base(dbc)
		{
			// A null message becomes "Unknown error", so the field is never null.
			this.errorMessage = errorMessage ?? "Unknown error";
		}

		public string Details
		{
			get { return "Double click for details"; }
		}

		public override string Identifier
		{
			get { return "ErrorMessage"; }
		}

		public override string DisplayName
		{
			get
			{
				return "Error";
			}
		}

		public override bool CanHaveChildren
		{
			get { return false; }
		}

		public sealed override string StyleName
		{
			get { return "detailsTemplate"; }
		}

		public override string Image
		{
			get
			{
				return "pack://application:,,,/SQLPro.Core;component/Assets/Images/DatabaseTreeError-32.png";
			}
		}

		public override ContextMenu ContextMenu
		{
			// Returning null gives this node no context menu.
			get { return null; }
		}

		public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The box is owned by the window that holds the clicked element, which keeps it above
			// that window.
			MessageBox.Show(Window.GetWindow(sender as DependencyObject), this.errorMessage, "Failed to load entries", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

	}
}
