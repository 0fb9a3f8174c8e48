using System.Windows.Input;

namespace Jalsanix.Core.UI
{
    /// <summary>
    /// A class containing Context Menu Commands for the Database Tree View
    /// </summary>
    public static class TreeCommands
    {
        public static readonly RoutedUICommand NewColumnCommand = new RoutedUICommand("New column",
            "com.jalsanix.sqlpro.databaseTree.newColumnCommand", typeof(TreeCommands));
    }
}
