/*
 * The tree entry that tells of a newer version in the Store. Double click, or its menu, starts the
 * download through the tree's update command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core.UI;

namespace SQLPro.Core.Business
{
	/// <summary>
	/// A leaf entry whose double click and menu item both raise the one shared
	/// UpdateVersionCommand, so a single binding for that instance handles either.
	/// </summary>
	public sealed class SQLProUpdateAvailableDatabaseTreeEntry : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails, ISQLProDatabaseTreeHasDoubleClick
	{
		public SQLProUpdateAvailableDatabaseTreeEntry(SQLProDBC dbc) : base(dbc)
		{
		}

		public string Details
		{
			get { return "Double click to update"; }
		}

		public override string Identifier
		{
			get { return "UpdateAvailable"; }
		}

		public override string DisplayName
		{
			get { return "Update available"; }
		}

		public override bool CanHaveChildren
		{
			get { return false; }
		}

		public override string StyleName
		{
			get { return "detailsTemplate"; }
		}

		public override string Image
		{
			get { return PathForImageName("Refresh.png"); }
		}

		public override ContextMenu ContextMenu
		{
			get
			{
				// A new menu is built on each read of the property.
				ContextMenu menu = new ContextMenu();
				menu.Items.Add(new MenuItem()
				{
					Header = "Update now",
					Command = SQLProDatabaseTreeEntryCommands.UpdateVersionCommand
				});

				return menu;
			}
		}

		public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Executing on the clicked element routes the command upward from it, so a
			// CommandBinding for UpdateVersionCommand on an ancestor handles the double click.
			SQLProDatabaseTreeEntryCommands.UpdateVersionCommand.Execute(null, sender as IInputElement);
		}
	}
}
