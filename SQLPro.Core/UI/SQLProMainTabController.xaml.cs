/*
 * Manages a WPF TabControl whose items come from an observable list of tab models, each wrapping a
 * query tab view controller. New tabs come from the new-tab button, opened files, a static
 * helper's request event and a query tab's own request. Each of these builds a model, wires its
 * controller through InitializeQueryTabViewController, adds it to the list, then selects it in a
 * later dispatcher callback. Host commands such as save, format and execute act only when the
 * selected item is a tab model whose content is a query tab controller. Connection and picker
 * lookups from tabs are forwarded out through this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalsanix.Core;
using Jalsanix.Core.Helpers;
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.Core.Helpers;
using SQLPro.Core.QueryLoader;

namespace SQLPro.Core.UI
{
  /// <summary>
  /// Interaction logic for SQLProMainTabController.xaml
  /// </summary>
  public partial class SQLProMainTabController : System.Windows.Controls.UserControl
  {
    #region Delegates and Events
    /// <summary>
    /// Raised from tabControl_SelectionChanged with the newly selected model, which is null when
    /// nothing is selected.
    /// </summary>
    public delegate void SelectedTabChanged(SQLProMainTabItem newSelectedTab);
    public event SelectedTabChanged OnSelectedTabChanged;
    /// <summary>
    /// Forwarded to from every query tab; when nothing subscribes, the tab receives null.
    /// </summary>
    public delegate IEnumerable<SQLProServerDatabasePickerEntry> AllPossibleServerDatabasePickerEntriesHandler();
    public event
      AllPossibleServerDatabasePickerEntriesHandler
        AllPossibleServerDatabasePickerEntries;

    /// <summary>
    /// Forwarded to from every query tab to turn a connection id into a DBC; yields null when
    /// nothing subscribes.
    /// </summary>
    public delegate SQLProDBC DbcForConnectionIdHandler(string connectionId);
    public event DbcForConnectionIdHandler DbcForConnectionId;
    /// <summary>
    /// Asked first by the new-tab button for a DBC; a null result falls back to the selected tab's
    /// DBC.
    /// </summary>
    public delegate SQLProDBC DBCFromDatabaseTree();
    public event DBCFromDatabaseTree OnDBCFromDatabaseTree;
    #endregion

    #region Properties
    /// <summary>
    /// Static, so "Untitled N.sql" numbering is shared by every instance of this control. It is
    /// pre-incremented, so the first generated name is "Untitled 1.sql".
    /// </summary>
    private static uint currentTabId = 0u;
    public ObservableCollection<SQLProMainTabItem> Tabs { get; set; }
    /// <summary>
    /// Holds the previous selection, because by the time SelectionChanged runs, SelectedItem
    /// already points at the new tab.
    /// </summary>
    private SQLProMainTabItem CurrentlySelectedTab;

    /// <summary>
    /// Bindable model for one tab: the header text, a busy flag driven by query start and finish,
    /// and the tab's content control.
    /// </summary>
    public class SQLProMainTabItem : INotifyPropertyChanged
    {
      private string header = string.Empty;
      private bool busy = false;
      public string Header
      {
        get => header;
        set
        {
          header = value;
          // The property is passed as a lambda, so the raised name comes from the expression
          // rather than a literal string.
          this.NotifyPropertyChanged(() => Header);
        }
      }

      public SQLProTabControl Content { get; set; }

      public bool Busy
      {
        get => busy;
        set
        {
          // Raises PropertyChanged only on a real change, so repeated start or finish events cause
          // no extra notifications.
          if(busy != value)
          {
            busy = value;
            this.NotifyPropertyChanged(() => Busy);
          }
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Takes the property name from the lambda body. A UnaryExpression body is a conversion
      /// wrapped around the member access, so its operand is unwrapped. Any other body shape fails
      /// the cast with InvalidCastException.
      /// </summary>
      public void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
      {
        LambdaExpression lambda = property;
        MemberExpression memberExpression;
        if (lambda.Body is UnaryExpression)
        {
          var unaryExpression = (UnaryExpression)lambda.Body;
          memberExpression = (MemberExpression)unaryExpression.Operand;
        }
        else
        {
          memberExpression = (MemberExpression)lambda.Body;
        }
        OnPropertyChanged(memberExpression.Member.Name);
      }

      public void OnPropertyChanged(string propertyName)
      {
        // Exceptions thrown by subscribers are swallowed, so the Header and Busy setters do not
        // throw because of a handler.
        try
        {
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        catch { }
      }
    }

    #endregion

    public SQLProMainTabController()
    {
      Tabs = new ObservableCollection<SQLProMainTabItem>();
      InitializeComponent();
      // WPF will not set ItemsSource while Items already holds entries, so anything declared in
      // XAML is cleared first.
      this.tabControl.Items.Clear();
      this.tabControl.ItemsSource = Tabs;

      ApplicationPrefereces.Instance.OnApplicationThemeUpdated += OnApplicationThemeUpdated;
      // Applies the current theme at once; the handler ignores its sender, so passing null is
      // fine.
      this.OnApplicationThemeUpdated(null);


      SQLProQueryTabHelper.OnReqeustNewQueryTab += SQLProQueryTabHelper_OnReqeustNewQueryTab;
    }


    private void SQLProQueryTabHelper_OnReqeustNewQueryTab(
      HSQueryLoader queryLoader, 
      SQLProDBC dbc, 
      bool runQuery, 
      string tabName = null, 
      string filePath = null)
    {
      if(string.IsNullOrEmpty(tabName))
      {
        // If the shared counter stands at 2, this tab is named "Untitled 3.sql". A name that is
        // given is kept as it is.
        tabName = string.Format("Untitled {0}.sql", (++currentTabId).ToString());
      }

      var newTab = new SQLProMainTabItem() { Header = tabName };

      var queryTab = InitializeQueryTabViewController(dbc, newTab, filePath, null);
      newTab.Content = queryTab;

      Tabs.Add(newTab);

      // Selection and query loading are deferred to a later UI-thread pass, after the TabControl
      // has processed the item just added.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.tabControl.SelectedItem = newTab;
        queryTab.BeginLoadingQuery(queryLoader, runQuery);

      }));
    }

    private void OnApplicationThemeUpdated(ApplicationPrefereces sender)
    {
      var fileName = string.Empty;

      // Only Light and Dark pick an image. Any other theme leaves fileName empty.
      switch (ApplicationPrefereces.Instance.ApplicationTheme)
      {
        case ApplicationTheme.Light:
          fileName = "CloseTabLight-32.png";
          break;
        case ApplicationTheme.Dark:
          fileName = "CloseTabDark-32.png";
          break;
      }

      // Replaces the "CloseTabImage" resource entry each time the theme changes.
      this.Resources["CloseTabImage"] = new BitmapImage(ResourceHelper.UriForResourceNamed(fileName));
    }

    /// <summary>
    /// The image sits in its tab's header: close that tab, asking first if it has unsaved changes.
    /// </summary>
    private void Image_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // The image sits in its tab's header: close that tab, asking first if it has unsaved changes
      this.tabControl.SelectedItem = (sender as FrameworkElement).DataContext;
      this.CloseCurrentTab();
    }

    /// <summary>
    /// Like the other current-tab commands below, this does nothing unless a tab model holding a
    /// query tab controller is selected.
    /// </summary>
    public void ShowServerDatabasePicker()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).ShowServerDatabasePicker();
    }

    public void ShowHistoryWindow()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).ShowHistoryWindow();
    }

    public void ExecuteCurrentTabQuery()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).ExecuteUserQuery();
    }

    /// <summary>
    /// Execute and format are allowed under the same condition as save: a query tab is selected.
    /// </summary>
    public bool CanExecuteQueryCurrentTab()
    {
      return this.CanSaveCurrentTab();
    }

    public bool CanFormatCurrentTab()
    {
      return this.CanSaveCurrentTab();
    }

    public bool CanSaveCurrentTab()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return false;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return false;

      return true;
    }

    public void FormatCurrentTabPretty()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).FormatPrettyPrint();
    }

    public void SaveCurrentTab()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).SaveQuery();
    }

    public void ToggleHideShowResultsCurrentTab()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).ToggleHideShowResultsGrid();
    }

    public void SaveCurrentTabAs()
    {
      var selectedItem = this.tabControl.SelectedItem;

      if (!(selectedItem is SQLProMainTabItem))
        return;

      var selectedTab = selectedItem as SQLProMainTabItem;

      if (!(selectedTab.Content is SQLProQueryTabViewController))
        return;

      (selectedTab.Content as SQLProQueryTabViewController).SaveQueryAs();
    }

    public uint NumberOfTabs
    {
      get
      {
        return (uint)Tabs.Count;
      }
    }

    /// <summary>
    /// A null or empty queryText leaves the new editor blank.
    /// </summary>
    public void AddQueryTab(SQLProDBC dbc, string queryText = null)
    {
      var newTab = new SQLProMainTabItem() { Header = string.Format("Untitled {0}.sql", (++currentTabId).ToString()) };

      var queryTab = InitializeQueryTabViewController(dbc, newTab, null, queryText);
      newTab.Content = queryTab;

      Tabs.Add(newTab);

      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.tabControl.SelectedItem = newTab;
      }));
    }

    /// <summary>
    /// Opens a new query tab
    /// </summary>
    /// <param name="queryLoader"></param>
    /// <param name="runQueryOnLoad"></param>
    public void AddQueryTab(SQLProDBC dbc, HSQueryLoader queryLoader, bool runQueryOnLoad = false)
    {
      // Unlike the other overload, this starts loading the query in the deferred callback, once
      // the new tab is selected.
      var newTab = new SQLProMainTabItem() { Header = string.Format("Untitled {0}.sql", (++currentTabId).ToString()) };

      var queryTab = InitializeQueryTabViewController(dbc, newTab, null, null);
      newTab.Content = queryTab;

      Tabs.Add(newTab);

      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.tabControl.SelectedItem = newTab;
        queryTab.BeginLoadingQuery(queryLoader, runQueryOnLoad);
      }));
    }

    public void OpenQueryFile(SQLProDBC dbc, string filePath)
    {
      // The header shows only the file name, e.g. "C:\q\report.sql" becomes "report.sql".
      var newTab = new SQLProMainTabItem() { Header = System.IO.Path.GetFileName(filePath) };

      var queryTab = InitializeQueryTabViewController(dbc, newTab, filePath, null);

      newTab.Content = queryTab;

      Tabs.Add(newTab);

      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.tabControl.SelectedItem = newTab;
      }));
    }

    /// <summary>
    /// Binds a new controller to its tab model. Query start and finish toggle Busy, a path change
    /// renames the header, and lookups and new-tab requests route back through this control.
    /// </summary>
    private SQLProQueryTabViewController InitializeQueryTabViewController(SQLProDBC dbc, SQLProMainTabItem tabItem, string filePath, string queryText)
    {
      var tabController = new SQLProQueryTabViewController(filePath);
      tabController.DBC = dbc;

      tabController.Loaded += this.QueryTabViewController_Loaded;
      tabController.OnStartedRunningQuery += s => tabItem.Busy = true;
      tabController.OnFinishedRunningQuery += s => tabItem.Busy = false;
      tabController.OnFilePathChanged += (s, newFilePath) => tabItem.Header = System.IO.Path.GetFileName(newFilePath);
      tabController.AllPossibleServerDatabasePickerEntries += this.QueryTabViewController_AllPossibleServerDatabasePickerEntries;
      tabController.DbcForConnectionId += this.QueryTabViewController_DbcForConnectionId;
      tabController.OnRequestQueryInNewTab += this.QueryTabViewController_OnRequestQueryInNewTab;

      // Only non-empty text is written, so the editor keeps whatever the controller itself loaded
      // from filePath.
      if (!string.IsNullOrEmpty(queryText))
        tabController.queryTextEditor.Text = queryText;

      return tabController;
    }

    /// <summary>
    /// A query tab asking for a new tab gets an untitled tab prefilled with the query and using the
    /// given DBC.
    /// </summary>
    private void QueryTabViewController_OnRequestQueryInNewTab(string query, SQLProDBC dbc)
    {
      this.AddQueryTab(dbc, query);
    }

    private SQLProDBC QueryTabViewController_DbcForConnectionId(string connectionId)
    {
      return DbcForConnectionId?.Invoke(connectionId);
    }

    private IEnumerable<SQLProServerDatabasePickerEntry> QueryTabViewController_AllPossibleServerDatabasePickerEntries()
    {
      return AllPossibleServerDatabasePickerEntries?.Invoke();
    }

    /// <summary>
    /// Gives the editor keyboard focus once the tab's content is loaded.
    /// </summary>
    private void QueryTabViewController_Loaded(object sender, RoutedEventArgs e)
    {
      (sender as SQLProQueryTabViewController).queryTextEditor.Focus();
    }

    public void CloseCurrentTab()
    {
      // With tabs present, the code expects a selected model holding a query tab controller.
      if (this.Tabs.Count == 0)
        return;

      var tab = this.tabControl.SelectedItem as SQLProMainTabItem;

      var controller = tab.Content as SQLProQueryTabViewController;

      // If has been modified, prompt before closing
      if (controller.HasBeenModified)
      {
        // Answering No keeps the tab; Yes discards the changes.
        if (System.Windows.MessageBox.Show(System.Windows.Window.GetWindow(this), $@"The tab '{tab.Header}' has unsaved changes. Would you like to continue closing this tab without saving the changes?", "Unsaved changes", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation)
           == MessageBoxResult.No)
        {
          return;
        }
      }

      // Removes by SelectedIndex, which matches the position in Tabs because Tabs is the control's
      // ItemsSource.
      this.Tabs.RemoveAt(this.tabControl.SelectedIndex);
    }

    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged bubbles up from selectors nested inside tab content; only this control's
      // own tab switches are handled.
      if (e.Source != this.tabControl)
        return;

      if (CurrentlySelectedTab != null)
        CurrentlySelectedTab.Content.TabWillLoseFocus();

      CurrentlySelectedTab = this.tabControl.SelectedItem as SQLProMainTabItem;

      OnSelectedTabChanged?.Invoke(CurrentlySelectedTab);

      if (CurrentlySelectedTab != null)
        CurrentlySelectedTab.Content.TabWillReceiveFocus();
    }

    /// <summary>
    /// Closes the currently selected tab; the menu item's DataContext is only checked to be a tab
    /// model.
    /// </summary>
    private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
    {
      // Ensure it is a menu item
      if (!(sender is MenuItem))
        return;

      var menuItem = sender as MenuItem;

      // Ensure we got data context
      if (menuItem.DataContext == null || !(menuItem.DataContext is SQLProMainTabItem))
        return;

      this.CloseCurrentTab();
    }

    private void TabItemGrid_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (e.Handled)
        return;

      // Passes whenever the right button is not held, so a left-button release also gets through.
      if (e.RightButton != MouseButtonState.Released)
        return;

      // Ensure sender is a depenency object
      if (!(sender is DependencyObject))
        return;

      var depObj = sender as DependencyObject;

      // Walks up the visual tree from the clicked element to its generated TabItem.
      var clickedTabItem = VisualTreeHelpers.FindAncestor<TabItem>(depObj);

      // Ensure we found our container
      if (clickedTabItem == null)
        return;

      // A TabItem generated from ItemsSource has the tab model as its Content. If no model
      // matches, the selection is cleared to null.
      var clickedSQLProMainTabItem = this.Tabs.Where(t => clickedTabItem.Content == t).FirstOrDefault();

      this.tabControl.SelectedItem = clickedSQLProMainTabItem;
    }

    /// <summary>
    /// Looks for a DBC in order: the database tree, then the selected tab's controller, else null.
    /// </summary>
    private void NewTabButton_Click(object sender, RoutedEventArgs e)
    {
      SQLProDBC dbc = null;

      // Give us a chance to see if we can get the DBC from the database tree
      if(OnDBCFromDatabaseTree != null)
      {
        dbc = OnDBCFromDatabaseTree?.Invoke();
      }

      if(dbc == null && this.Tabs.Count != 0)
      {
        // Assumes that, with tabs present, the selected item is a model holding a query tab
        // controller.
        var controller = (this.tabControl.SelectedItem as SQLProMainTabItem).Content as SQLProQueryTabViewController;

        dbc = controller.DBC;
      }

      this.AddQueryTab(dbc);
    }
  }
}
