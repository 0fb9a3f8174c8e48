/*
 * Hosts the main SQL editor window. On first render it runs a one-time licence, subscription or
 * trial gate, then shows the connection dialog modally, and finally opens any query file given in
 * FileToOpen. Menu items and toolbar buttons bind to RelayCommand properties that are created on
 * first use. Most of these commands forward to SQLProDocument or its MainTabController, and
 * several take their enabled state from the current tab, so the tab-changed handler must re-raise
 * CanExecuteChanged on them. Shortcut labels and theme check marks are rebuilt from the preference
 * singletons at construction and on every preference change.
 */
using Jalsanix.Core;
using Jalsanix.Core.Commands;
using Jalsanix.Core.License;
using Jalsanix.Core.UI.Controls;
using Jalsanix.Core.UI.Dialogs;
using Jalsanix.Core.Business;
using SQLPro.Core.Business;
using SQLPro.Core.Preferences;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.Core.UI;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Jalsanix.UWP;

namespace SQLPro.Core.UI
{
    /// <summary>
    /// Interaction logic for SQLProMainWindow.xaml
    /// </summary>
    public partial class SQLProMainWindow : HSCustomWindow
    {
        /// <summary>
        /// Set on the first ContentRendered so the startup gate and connection dialog run at most
        /// once for this window, even if the event is raised again.
        /// </summary>
        private bool _shown = false;

        /// <summary>
        /// A query file to open once the licence/trial gate and the connection screen have passed.
        /// </summary>
        public string FileToOpen { get; set; }

        public SQLProMainWindow()
        {
            InitializeComponent();
            // Routes the connect command raised from database tree entries to this window's
            // ConnectCommand, so a tree entry opens the same connection dialog as the menu.
            CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.ConnectCommand, (sender, e) =>
            {
                ConnectCommand.Execute(e);
            }));
            // Applied once here so shortcuts and theme checks are correct before any preference
            // change. The subscription below keeps them current for as long as the preferences
            // singleton holds this handler.
            PreferencesChanged();

            SQLProPreferences.Instance.OnPreferencesChanged += delegate
            {
                PreferencesChanged();
            };
        }

        /// <summary>
        /// Copies each configured keyboard shortcut into its menu item and key binding, then
        /// mirrors the stored application theme into the two theme check marks.
        /// </summary>
        private void PreferencesChanged()
        {
            // Keyboard shortcuts changed so update the menu items
            HSKeyboardShortcut.PopulateMenuItem(SQLProPreferences.Instance.FormatQueryKeyboardShortcut,
                FormatQueryMenuItem, FormatQueryKeyBinding);

            HSKeyboardShortcut.PopulateMenuItem(SQLProPreferences.Instance.HideShowQueryResultsShortcut,
                HideShowResultsMenuItem, HideShowResultsKeyBinding);

            HSKeyboardShortcut.PopulateMenuItem(SQLProPreferences.Instance.QueryMenuKeyboardShortcut,
                RunQueryMenuItem, RunQueryKeyBinding);

            HSKeyboardShortcut.PopulateMenuItem(SQLProPreferences.Instance.QueryHistoryKeyboardShortcut,
                QueryHistoryMenuItem, QueryHistoryKeyBinding);

            // Only Light and Dark are handled; any other theme value leaves both check marks as
            // they were.
            switch (ApplicationPrefereces.Instance.ApplicationTheme)
            {
                case ApplicationTheme.Light:
                    MenuItemLightTheme.IsChecked = true;
                    MenuItemDarkTheme.IsChecked = false;
                    break;
                case ApplicationTheme.Dark:
                    MenuItemLightTheme.IsChecked = false;
                    MenuItemDarkTheme.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Runs the startup gate once. It checks the licence, then the subscription if there is no
        /// licence, then shows either the app-store purchase window, the trial window or neither.
        /// The connection dialog and any pending file come after that.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;
            _shown = true;

            // Starts as unlicensed. If reading the licence throws, the error is logged and this
            // stays false, so the subscription check still runs.
            var hasLicense = false;

            // Is a license active?
            try
            {
                hasLicense = HSLicense.Instance.IsLicenseActive;
            }
            catch (Exception ex)
            {
                HSLogHelper.LogError("Failed to get license details.", ex);
            }

            // No license found. Have they purchased a subscription?
            if (!hasLicense)
            {
                // Check if they have purchased.
                try
                {
                    hasLicense = HSIAPSubscriptionHelper.Instance.HasPurchasedSubscription;
                }
                catch (Exception ex)
                {
                    // A failing subscription lookup counts as licensed, so the user goes straight
                    // to the connection dialog rather than to a purchase or trial window.
                    HSLogHelper.LogError("Failed to get subscription details.", ex);
                    // Shall allow.
                    hasLicense = true;
                }
            }

            // We are using App store
            if(!hasLicense && HSAppStoreHelper.IsAppStore)
            {
                // App store builds show the purchase window instead of the trial window. The
                // connection dialog follows whatever the purchase outcome, since hasLicense is not
                // checked again.
                Window startupPurchaseWindow = new HSStartupPurchaseWindow();
                startupPurchaseWindow.Owner = this;
                startupPurchaseWindow.ShowDialog();

                DisplayConnectWindow();
            }
            // Invoke license dialog
            else if (!hasLicense)
            {
                // After the trial window closes, the licence is read again. For example, DaysLeft
                // of 0 with no active licence ends the process with exit code -1, while DaysLeft
                // of 3 continues to the connection dialog.
                Window startupLicenseWindow = new HSTrialWindow();
                startupLicenseWindow.Owner = this;
                startupLicenseWindow.ShowDialog();

                // No trial left and not a license
                if (HSLicense.Instance.DaysLeft <= 0 && !HSLicense.Instance.IsLicenseActive)
                    Environment.Exit(-1);
                else
                    DisplayConnectWindow();
            }
            else
            {
                DisplayConnectWindow();
            }

            // Reached only after the modal connection dialog has closed, whether or not a
            // connection was made, and never when the trial check has exited the process.
            if (!string.IsNullOrEmpty(FileToOpen))
                SQLProDocument.OpenQueryFile(FileToOpen);
        }

        /// <summary>
        /// Shows the connection screen modally. Only a true dialog result adds the connected object
        /// to the document; cancelling or closing the dialog adds nothing.
        /// </summary>
        private void DisplayConnectWindow()
        {
            SQLProConnectionScreenWindowController connectWindow = new SQLProConnectionScreenWindowController();
            connectWindow.Owner = this;
            if (connectWindow.ShowDialog() == true)
            {
                SQLProDocument.AddConnectionDBC(connectWindow.ConnectedDBC);
            }
        }

        private ICommand connectCommand;

        /// <summary>
        /// Created on first read and then reused, so the menu binding and the tree-entry
        /// CommandBinding share one instance.
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                if (connectCommand == null)
                    connectCommand = new RelayCommand(() =>
                    {
                        DisplayConnectWindow();
                    });
                return connectCommand;
            }
        }

        #region -- NewTabCommand
        private ICommand newTabCommand;

        public ICommand NewTabCommand
        {
            get
            {
                if (newTabCommand == null)
                    newTabCommand = new RelayCommand(() =>
                    {
                        SQLProDocument.AddEmptyTab();
                    });
                return newTabCommand;
            }
        }

        #endregion
        /// <summary>
        /// The command fields from here on follow the same pattern. The ??= in each getter creates
        /// the RelayCommand on first read and returns that same instance afterwards.
        /// RaiseCanExecuteChanged in the tab-changed handler relies on this to reach the instance
        /// the UI is bound to.
        /// </summary>
        RelayCommand minimizeWindowCommand;

        /// <summary>
        /// Minimizes the window
        /// </summary>
        public RelayCommand MinimizeWindowCommand
        {
            get
            {
                minimizeWindowCommand ??= new RelayCommand(() =>
                    {
                        WindowState = WindowState.Minimized;
                    });
                return minimizeWindowCommand;
            }
        }

        RelayCommand maximizeWindowCommand;

        /// <summary>
        /// Maximizes the window
        /// </summary>
        public RelayCommand MaximizeWindowCommand
        {
            get
            {
                maximizeWindowCommand ??= new RelayCommand(() =>
                    {
                        WindowState = WindowState.Maximized;
                    });
                return maximizeWindowCommand;
            }
        }

        RelayCommand lightThemeCommand;

        /// <summary>
        /// Switches to the light theme
        /// </summary>
        public RelayCommand LightThemeCommand
        {
            get
            {
                lightThemeCommand ??= new RelayCommand(() =>
                    {
                        // The check marks are set here directly rather than through
                        // PreferencesChanged, and the choice is then stored through
                        // ApplicationPrefereces.
                        MenuItemLightTheme.IsChecked = true;
                        MenuItemDarkTheme.IsChecked = false;

                        ApplicationPrefereces.Instance.UpdateApplicationTheme(ApplicationTheme.Light);
                    });
                return lightThemeCommand;
            }
        }

        RelayCommand darkThemeCommand;

        /// <summary>
        /// Switches to the dark theme
        /// </summary>
        public RelayCommand DarkThemeCommand
        {
            get
            {
                darkThemeCommand ??= new RelayCommand(() =>
                    {
                        MenuItemLightTheme.IsChecked = false;
                        MenuItemDarkTheme.IsChecked = true;

                        ApplicationPrefereces.Instance.UpdateApplicationTheme(ApplicationTheme.Dark);
                    });
                return darkThemeCommand;
            }
        }

        RelayCommand viewLogsCommand;

        public RelayCommand ViewLogsCommand
        {
            get
            {
                viewLogsCommand ??= new RelayCommand(() =>
                    {
                        // A null log folder makes the command do nothing. A missing folder is
                        // created first so there is a folder to open.
                        var logsLocation = HSLogHelper.LogFolderPath;
                        if (logsLocation == null)
                            return;

                        try
                        {
                            // Is the directory there?
                            // Create the directory.
                            if (!Directory.Exists(logsLocation))
                                Directory.CreateDirectory(logsLocation);
                            // A Uri built from a rooted path is a file URI. A relative path throws
                            // UriFormatException, which the catch below logs like any other
                            // failure.
                            Launcher.LaunchURL(new Uri(logsLocation));
                        }
                        catch (Exception ex)
                        {
                            HSLogHelper.LogError("Failed to open logs directory.", ex);
                        }
                    });
                return viewLogsCommand;
            }
        }

        RelayCommand closeTabCommand;

        public RelayCommand CloseTabCommand
        {
            get
            {
                // Enabled only while at least one tab is open.
                closeTabCommand ??= new RelayCommand(() =>
                    {
                        SQLProDocument.CloseCurrentTab();
                    }, () => SQLProDocument.MainTabController.NumberOfTabs > 0);
                return closeTabCommand;
            }
        }

        RelayCommand closeAllTabCommand;

        public RelayCommand CloseAllTabsCommand
        {
            get
            {
                closeAllTabCommand ??= new RelayCommand(() =>
                    {
                        // Each tab with unsaved changes asks first; a refused close stops here.
                        uint numberOfTabs;
                        // Each pass records the count, closes the current tab and compares. With 3
                        // tabs the count goes from 3 to 2 to 1 to 0, and the loop ends on zero. If
                        // a close is refused and the count stays at 2, the equal counts end the
                        // loop instead of repeating forever.
                        do
                        {
                            numberOfTabs = SQLProDocument.MainTabController.NumberOfTabs;
                            SQLProDocument.CloseCurrentTab();
                        } while (0 != SQLProDocument.MainTabController.NumberOfTabs
                            && numberOfTabs != SQLProDocument.MainTabController.NumberOfTabs);
                    }, () => SQLProDocument.MainTabController.NumberOfTabs > 0);
                return closeAllTabCommand;
            }
        }

        RelayCommand executeQueryCommand;

        public RelayCommand ExecuteQueryCommand
        {
            get
            {
                // This command and the next two share CanExecuteQueryCurrentTab, so history and
                // the server/database picker are enabled exactly when the current tab can run a
                // query.
                executeQueryCommand ??= new RelayCommand(() =>
                    {
                        SQLProDocument.ExecuteCurrentTabQuery();
                    }, () => SQLProDocument.MainTabController.CanExecuteQueryCurrentTab());
                return executeQueryCommand;
            }
        }

        RelayCommand showHistoryCommand;

        public RelayCommand ShowHistoryCommand
        {
            get
            {
                showHistoryCommand ??= new RelayCommand(() =>
                    {
                        SQLProDocument.ShowHistoryWindow();
                    }, () => SQLProDocument.MainTabController.CanExecuteQueryCurrentTab());
                return showHistoryCommand;
            }
        }
        RelayCommand showServerDatabasePicker;

        public RelayCommand ShowServerDatabasePickerCommand
        {
            get
            {
                showServerDatabasePicker ??= new RelayCommand(() =>
                    {
                        SQLProDocument.ShowServerDatabasePicker();
                    }, () => SQLProDocument.MainTabController.CanExecuteQueryCurrentTab());
                return showServerDatabasePicker;
            }
        }

        private ICommand helpAboutCommand;

        public ICommand HelpAboutCommand
        {
            get
            {
                if (helpAboutCommand == null)
                    helpAboutCommand = new RelayCommand(() =>
                    {
                        Window about = new SQLProAboutWindow();
                        about.Owner = this;
                        about.ShowDialog();
                    });
                return helpAboutCommand;
            }
        }

        private ICommand helpRateCommand;

        public ICommand HelpRateCommand
        {
            get
            {
                helpRateCommand ??= new RelayCommand(async () =>
                    {
                        await StoreReviewHelper.ShowRatingReviewDialog();
                    });
                return helpRateCommand;
            }
        }

        #region -- Open File
        RelayCommand openFileCommand;

        public RelayCommand OpenFileCommand
        {
            get
            {
                openFileCommand ??= new RelayCommand(() =>
                    {
                        // Uses the Windows Forms dialog. The filter lists .sql files first and all
                        // files second.
                        System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
                        {
                            DefaultExt = "sql",
                            Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*"
                        };

                        // Only an OK result opens the file, and the path goes into the
                        // recent-files list after the document has opened it. Cancelling leaves
                        // both untouched.
                        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            SQLProDocument.OpenQueryFile(openFileDialog.FileName);
                            Jalsanix.Core.Helpers.RecentFilesHelper.AddToList(openFileDialog.FileName);
                        }
                    });
                return openFileCommand;
            }
        }

        RelayCommand saveFileCommand;

        public RelayCommand SaveFileCommand
        {
            get
            {
                saveFileCommand ??= new RelayCommand(() =>
                    {
                        // Enabled only when the current tab reports it can be saved; Save As below
                        // uses the same predicate.
                        SQLProDocument.MainTabController.SaveCurrentTab();
                    }, () => SQLProDocument.MainTabController.CanSaveCurrentTab());
                return saveFileCommand;
            }
        }
        #endregion

        RelayCommand hideShowDatabaseTreeCommand;

        /// <summary>
        /// Hides or shows the tree panel
        /// </summary>
        public RelayCommand HideShowDatabaseTreeCommand
        {
            get
            {
                hideShowDatabaseTreeCommand ??= new RelayCommand(() =>
                    {
                        // Has no CanExecute predicate, so it stays enabled whether or not any tab
                        // is open.
                        SQLProDocument.HideShowDatabaseTree();
                    });
                return hideShowDatabaseTreeCommand;
            }
        }

        RelayCommand hideShowResultsCommand;
        public RelayCommand HideShowResultsCommand
        {
            get
            {
                // Shares CanSaveCurrentTab with the save commands, so results can be toggled
                // exactly when the current tab can be saved.
                hideShowResultsCommand ??= new RelayCommand(() =>
                    {
                        SQLProDocument.MainTabController.ToggleHideShowResultsCurrentTab();
                    }, () => SQLProDocument.MainTabController.CanSaveCurrentTab());
                return hideShowResultsCommand;
            }
        }

        RelayCommand saveFileAsCommand;

        public RelayCommand SaveFileAsCommand
        {
            get
            {
                saveFileAsCommand ??= new RelayCommand(() =>
                    {
                        SQLProDocument.MainTabController.SaveCurrentTabAs();
                    }, () => SQLProDocument.MainTabController.CanSaveCurrentTab());
                return saveFileAsCommand;
            }
        }

        RelayCommand formatQueryCommand;

        public RelayCommand FormatQueryCommand
        {
            get
            {
                formatQueryCommand ??= new RelayCommand(() =>
                    {
                        // Enabled according to CanFormatCurrentTab. The key binding and menu text
                        // come from the format shortcut set up in PreferencesChanged.
                        SQLProDocument.MainTabController.FormatCurrentTabPretty();
                    }, () => SQLProDocument.MainTabController.CanFormatCurrentTab());
                return formatQueryCommand;
            }
        }

        /// <summary>
        /// The licence, preferences and exit menu entries use click handlers rather than commands.
        /// The first two show modal dialogs owned by this window.
        /// </summary>
        private void MenuItemLicense_Click(object sender, RoutedEventArgs e)
        {
            Window licenseWindow = new SQLProLicenseDialog();
            licenseWindow.Owner = this;
            licenseWindow.ShowDialog();
        }

        private void MenuItemPreferences_Click(object sender, RoutedEventArgs e)
        {
            Window preferencesWindow = new SQLProPreferencesWindow();
            preferencesWindow.Owner = this;
            preferencesWindow.ShowDialog();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Tells bound controls to re-read CanExecute for each command whose predicate reads the
        /// current tab or the tab count. Without this, buttons would keep the enabled state of the
        /// previously selected tab.
        /// </summary>
        private void SQLProDocument_OnSelectedTabChanged(SQLProMainTabController.SQLProMainTabItem newSelectedTab)
        {
            SaveFileCommand.RaiseCanExecuteChanged();
            SaveFileAsCommand.RaiseCanExecuteChanged();
            FormatQueryCommand.RaiseCanExecuteChanged();
            HideShowResultsCommand.RaiseCanExecuteChanged();
            
            // Header controls. Database picker, format, hidenshowresults, run query button
            CloseTabCommand.RaiseCanExecuteChanged();
            CloseAllTabsCommand.RaiseCanExecuteChanged();
            ExecuteQueryCommand.RaiseCanExecuteChanged();
            HideShowResultsCommand.RaiseCanExecuteChanged();
            ShowServerDatabasePickerCommand.RaiseCanExecuteChanged();
        }

        private void MenuItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
