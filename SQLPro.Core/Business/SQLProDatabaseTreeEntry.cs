/*
 * Base for database tree nodes. It keeps the connection each node was built from and supplies
 * shared connect, disconnect, refresh and new-query menu items.
 */
using System.Windows.Controls;

namespace SQLPro.Core.Business
{
	public abstract class SQLProDatabaseTreeEntry : Jalsanix.Core.UI.SQLProDatabaseTreeBaseEntry
	{
		private SQLProDBC dbc;
		public SQLProDBC DBC { get => dbc; }
		/// <summary>
		/// Each read builds a new MenuItem. A WPF element can have only one logical parent, so one
		/// item cannot be shared across context menus.
		/// </summary>
		public static MenuItem ConnectMenuItem => new MenuItem()
		{
			Header = "Connect...",
			Command = SQLProDatabaseTreeEntryCommands.ConnectCommand
		};

		public static MenuItem DisconnectMenuItem => new MenuItem()
		{
			Header = "Disconnect",
			Command = SQLProDatabaseTreeEntryCommands.DisconnectCommand
		};

		public static MenuItem RefreshMenuItem => new MenuItem()
		{
			Header = "Refresh",
			Command = SQLProDatabaseTreeEntryCommands.RefreshCommand
		};

		public static MenuItem NewQueryMenuItem => new MenuItem()
		{
			Header = "New query",
			Command = SQLProDatabaseTreeEntryCommands.NewQueryCommand,
		};

		public SQLProDatabaseTreeEntry(SQLProDBC dbc)
		{
			this.dbc = dbc;
		}
	}
}
