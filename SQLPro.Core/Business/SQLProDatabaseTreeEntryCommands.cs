/*
 * Defines the routed commands that the database tree's context menus raise. There is one static
 * instance per action, so every menu item built for an action refers to the same object. WPF
 * routes an executed command up the element tree until a CommandBinding for that exact instance
 * handles it. A handler must therefore bind to these fields, not to a command created with the
 * same name. Each constructor takes the display text, the command's name and the owning type.
 */
using System.Windows.Input;

using Jalsanix.Core;
using Jalsanix.Core.UI;
using System.Windows;
using SQLPro.Core.UI;

namespace SQLPro.Core.Business
{
    /// <summary>
    /// The fields are static and readonly, so each instance is created once, when the class is
    /// first used, and can be compared by reference for the whole run.
    /// </summary>
    public static class SQLProDatabaseTreeEntryCommands
    {
        /// <summary>
        /// The first string is the command's text and the second is its Name. Routing matches on
        /// the instance, not on the Name.
        /// </summary>
        public static readonly RoutedUICommand ConnectCommand = new RoutedUICommand(
                "ConnectCommand",
                "com.jalsanix.sqlpro.databaseTree.connectCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand DisconnectCommand = new RoutedUICommand(
                "DisconnectCommand",
                "com.jalsanix.sqlpro.databaseTree.disconnectCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand RefreshCommand = new RoutedUICommand(
                "RefreshCommand",
                "com.jalsanix.sqlpro.databaseTree.refreshCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand NewQueryCommand = new RoutedUICommand(
                "NewQueryCommand",
                "com.jalsanix.sqlpro.databaseTree.newQueryCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        /// <summary>
        /// CreateAndRunQueryCommand and CreateQueryCommand are separate instances, so a binding for
        /// one never catches the other.
        /// </summary>
        public static readonly RoutedUICommand CreateAndRunQueryCommand = new RoutedUICommand(
                "CreateAndRunQueryCommand",
                "com.jalsanix.sqlpro.databaseTree.createAndRunQueryCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand CreateQueryCommand = new RoutedUICommand(
                "CreateQueryCommand",
                "com.jalsanix.sqlpro.databaseTree.createQueryCommand",
                typeof(SQLProDatabaseTreeEntryCommands)
        );

        /// <summary>
        /// Export and import both act on a table as CSV but use different instances, so each needs
        /// its own binding.
        /// </summary>
        public static readonly RoutedUICommand ExportTableAsCSVCommand = new RoutedUICommand(
            "ExportTableAsCSVCommand",
            "com.jalsanix.sqlpro.databaseTree.ExportTableAsCSVCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand ImportTableAsCSVCommand = new RoutedUICommand(
            "ImportTableAsCSVCommand",
            "com.jalsanix.sqlpro.databaseTree.ImportTableAsCSVCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand AlterTableCommand = new RoutedUICommand(
            "AlterTableCommand",
            "com.jalsanix.sqlpro.databaseTree.alterTableCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand PreviewQueryCommand = new RoutedUICommand(
            "PreviewQueryCommand",
            "com.jalsanix.sqlpro.databaseTree.previewQueryCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand UpdateVersionCommand = new RoutedUICommand(
            "UpdateVersionCommand",
            "com.jalsanix.sqlpro.databaseTree.updateVersionCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );

        public static readonly RoutedUICommand ExecuteProcedureCommand = new RoutedUICommand(
            "ExecuteProcedureCommand",
            "com.jalsanix.sqlpro.databaseTree.executeProcedureCommand",
            typeof(SQLProDatabaseTreeEntryCommands)
        );
    }
}
