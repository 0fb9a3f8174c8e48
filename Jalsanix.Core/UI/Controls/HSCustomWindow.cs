/*
 * Gives a chromeless WPF window its own frame behaviour by wiring parts fetched from the control
 * template in the HSWindowStyle resource. OnApplyTemplate first looks up each named part into
 * fields and then attaches handlers. Dragging the border elements resizes the window. The caption
 * moves it and toggles maximize on double-click. The caption buttons and context menu minimize,
 * maximize, restore and close. A SizeChanged handler keeps the shadow margin, border visibility,
 * button visibility and menu enablement in step with WindowState, and a window-procedure hook
 * answers the maximize-size query.
 */
using System;
using Jalsanix.Core.Helpers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// Derived windows get this behaviour once the HSWindowStyle template is applied. The border,
    /// caption text, caption icon, caption panel, shadow grid and caption context menu parts must
    /// exist in that template, because the code dereferences them without null checks.
    /// </summary>
    public class HSCustomWindow : Window
    {
        /// <summary>
        /// Space left around the shadow grid in the Normal state; it drops to 0 when maximized so
        /// the content reaches the work-area edges.
        /// </summary>
        private const double GridShadowMargin = 20;

        /// <summary>
        /// These flags are plain properties, not dependency properties. HidesMaximizeButton,
        /// HidesMinimizeButton and HidesIcon are reapplied on every SizeChanged, while
        /// IsUtilityWindow also decides at template time whether resize handlers are attached at
        /// all.
        /// </summary>
        public bool HidesMaximizeButton { get; set; }
        public bool HidesMinimizeButton { get; set; }
        public bool IsUtilityWindow { get; set; }
        public bool HidesIcon { get; set; }

        /// <summary>
        /// Gap between the pointer and the edge being dragged, recorded at button press so the edge
        /// keeps that gap while resizing; only the axes the edge moves along are set, the others
        /// stay 0.
        /// </summary>
        Point cursorOffset;
        /// <summary>
        /// Window-relative Y of the latest caption press, used to place the window when a drag
        /// starts from the maximized state.
        /// </summary>
        double restoreTop;
        
        /// <summary>
        /// True while the caption context menu is open, so caption mouse moves do not start a
        /// DragMove meanwhile.
        /// </summary>
        bool borderContextMenuOpened;

        FrameworkElement borderLeft;
        FrameworkElement borderTopLeft;
        FrameworkElement borderTop;
        FrameworkElement borderTopRight;
        FrameworkElement borderRight;
        FrameworkElement borderBottomRight;
        FrameworkElement borderBottom;
        FrameworkElement borderBottomLeft;

        FrameworkElement caption;
        FrameworkElement captionStackPanel, captionText, captionIcon;
        FrameworkElement frame;
        FrameworkElement windowShadowGrid;
        MenuItem restoreMenu;
        MenuItem minimizeMenu;
        MenuItem maximizeMenu;
        MenuItem closeMenu;
        ContextMenu captionContextMenu;
        Button minimizeButton;
        Button maximizeButton;
        Button closeButton;
        Button restoreButton;

        /// <summary>
        /// Native window handle, only available once SourceInitialized has fired.
        /// </summary>
        IntPtr handle;

        /// <summary>
        /// Identifies which of the eight border parts a handler belongs to, which picks the cursor
        /// shape and which sides move during a resize.
        /// </summary>
        enum WindowBorderEdge
        {
            Left,
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft
        }

        /// <summary>
        /// The hook can only be added in SourceInitialized because the HWND does not exist before
        /// then; from then on WndProc answers WM_GETMINMAXINFO for every maximize.
        /// </summary>
        public HSCustomWindow()
        {
            this.SourceInitialized += (sender, e) =>
            {
                handle = (new WindowInteropHelper(this)).Handle;
                HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
            };

            // TryFindResource returns null when the style is not in scope, so the style must be
            // reachable from the window's or the application's resources for the part lookups to
            // find anything.
            Style = (Style)TryFindResource("HSWindowStyle");
            ApplicationPrefereces.Instance.OnApplicationThemeUpdated += OnApplicationThemeUpdated;
        }

        private void OnApplicationThemeUpdated(ApplicationPrefereces sender)
        {
        }

        /// <summary>
        /// Dependency property so the template can bind to it; the default brush instance in the
        /// metadata is shared by every window of this type.
        /// </summary>
        public static readonly DependencyProperty WindowBorderBackGroundProperty = DependencyProperty.Register("WindowBorderBackGround", typeof(SolidColorBrush), typeof(HSCustomWindow),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 127, 177))));
        public SolidColorBrush WindowBorderBackGround
        {
            get { return (SolidColorBrush)GetValue(WindowBorderBackGroundProperty); }
            set { SetValue(WindowBorderBackGroundProperty, value); }
        }

        public static readonly DependencyProperty WindowBackgroundBrushProperty = DependencyProperty.Register("WindowBackgroundBrush", typeof(SolidColorBrush), typeof(HSCustomWindow),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 127, 177))));
        public SolidColorBrush WindowBackgroundBrush
        {
            get { return (SolidColorBrush)GetValue(WindowBackgroundBrushProperty); }
            set { SetValue(WindowBackgroundBrushProperty, value); }
        }


        /// <summary>
        /// Read once at template time by RegisterBorders, so turning it on later leaves any resize
        /// handlers attached; the caption double-click and the SizeChanged handler read it live.
        /// </summary>
        public static readonly DependencyProperty IsFixedDimensionProperty = DependencyProperty.Register("IsFixedDimension", typeof(bool), typeof(HSCustomWindow), new PropertyMetadata(false));
        public bool IsFixedDimension
        {
            get { return (bool)GetValue(IsFixedDimensionProperty); }
            set { SetValue(IsFixedDimensionProperty, value); }
        }

        /// <summary>
        /// RegisterFrame, RegisterButtons and RegisterContextMenu fill the fields that the
        /// minimize, maximize, restore and close registrations null-check. Those registrations must
        /// therefore run afterwards, or they would attach nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RegisterFrame();
            RegisterButtons();
            RegisterContextMenu();
            RegisterBorders();
            RegisterCaption();
            RegisterWindowSizeChanged();
            RegisterMinimizeButton();
            RegisterMaximizeButton();
            RegisterRestoreButton();
            RegisterCloseButton();
        }



        private void RegisterFrame()
        {
            // GetTemplateChild returns null for a name the template lacks; windowShadowGrid's
            // margin is later switched between 0 and GridShadowMargin.
            frame = (FrameworkElement)GetTemplateChild("PART_WindowFrame");
            windowShadowGrid = (FrameworkElement)GetTemplateChild("WindowShadowGrid");
        }

        private void RegisterButtons()
        {
            minimizeButton = (Button)GetTemplateChild("PART_WindowCaptionMinimizeButton");
            restoreButton = (Button)GetTemplateChild("PART_WindowCaptionRestoreButton");
            maximizeButton = (Button)GetTemplateChild("PART_WindowCaptionMaximizeButton");
            closeButton = (Button)GetTemplateChild("PART_WindowCaptionCloseButton");
            captionText = (FrameworkElement)GetTemplateChild("PART_WindowCaptionText");
            captionStackPanel = (FrameworkElement)GetTemplateChild("PART_PanelCaptionButton");
            captionIcon = (FrameworkElement)GetTemplateChild("PART_WindowCaptionIcon");
        }

        void RegisterContextMenu()
        {
            restoreMenu = (MenuItem)GetTemplateChild("PART_Restore_Menu");
            minimizeMenu = (MenuItem)GetTemplateChild("PART_Minimize_Menu");
            maximizeMenu = (MenuItem)GetTemplateChild("PART_Maximize_Menu");
            closeMenu = (MenuItem)GetTemplateChild("PART_Close_Menu");
            captionContextMenu = (ContextMenu)GetTemplateChild("PART_CaptionContextMenu");
            // The flag follows the menu, so a right-click on the caption followed by a mouse move
            // does not start a drag.
            captionContextMenu.Opened += (sender, e) => { borderContextMenuOpened = true; };
            captionContextMenu.Closed += (sender, e) => { borderContextMenuOpened = false; };
        }

        private void DebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Width = 1366;
            Application.Current.MainWindow.Height = 768;
        }

        private void RegisterBorders()
        {
            borderLeft = (FrameworkElement)GetTemplateChild("PART_WindowBorderLeft");
            borderTopLeft = (FrameworkElement)GetTemplateChild("PART_WindowBorderTopLeft");
            borderTop = (FrameworkElement)GetTemplateChild("PART_WindowBorderTop");
            borderTopRight = (FrameworkElement)GetTemplateChild("PART_WindowBorderTopRight");
            borderRight = (FrameworkElement)GetTemplateChild("PART_WindowBorderRight");
            borderBottomRight = (FrameworkElement)GetTemplateChild("PART_WindowBorderBottomRight");
            borderBottom = (FrameworkElement)GetTemplateChild("PART_WindowBorderBottom");
            borderBottomLeft = (FrameworkElement)GetTemplateChild("PART_WindowBorderBottomLeft");

            // Evaluated once per template application, so windows that are fixed-size or utility
            // at that moment get no resize handlers on their borders.
            if (!IsFixedDimension && !IsUtilityWindow)
            {
                RegisterBorderEvents(WindowBorderEdge.Left, borderLeft);
                RegisterBorderEvents(WindowBorderEdge.TopLeft, borderTopLeft);
                RegisterBorderEvents(WindowBorderEdge.Top, borderTop);
                RegisterBorderEvents(WindowBorderEdge.TopRight, borderTopRight);
                RegisterBorderEvents(WindowBorderEdge.Right, borderRight);
                RegisterBorderEvents(WindowBorderEdge.BottomRight, borderBottomRight);
                RegisterBorderEvents(WindowBorderEdge.Bottom, borderBottom);
                RegisterBorderEvents(WindowBorderEdge.BottomLeft, borderBottomLeft);
            }
        }

        /// <summary>
        /// Resizing works in three steps per border: a left press records cursorOffset and captures
        /// the mouse, each move while captured recomputes Left, Top, Width and Height from the
        /// pointer, and release drops the capture. Each call adds four closures bound to its edge,
        /// so it must run once per border element.
        /// </summary>
        private void RegisterBorderEvents(WindowBorderEdge borderEdge, FrameworkElement border)
        {
            border.MouseEnter += (sender, e) =>
            {
                if (IsUtilityWindow)
                {
                    border.Cursor = Cursors.Arrow;
                    return;
                }

                // Resize cursors appear only when the window is not maximized and ResizeMode is
                // CanResize; otherwise the border shows an arrow even though its handlers are
                // attached.
                if (WindowState != WindowState.Maximized && ResizeMode == ResizeMode.CanResize)
                {
                    switch (borderEdge)
                    {
                        case WindowBorderEdge.Left:
                        case WindowBorderEdge.Right:
                            border.Cursor = Cursors.SizeWE;
                            break;
                        case WindowBorderEdge.Top:
                        case WindowBorderEdge.Bottom:
                            border.Cursor = Cursors.SizeNS;
                            break;
                        case WindowBorderEdge.TopLeft:
                        case WindowBorderEdge.BottomRight:
                            border.Cursor = Cursors.SizeNWSE;
                            break;
                        case WindowBorderEdge.TopRight:
                        case WindowBorderEdge.BottomLeft:
                            border.Cursor = Cursors.SizeNESW;
                            break;
                    }
                }
                else
                    border.Cursor = Cursors.Arrow;
            };

            border.MouseLeftButtonDown += (sender, e) =>
            {
                if (IsUtilityWindow)
                {
                    border.Cursor = Cursors.Arrow;
                    return;
                }

                if (WindowState != WindowState.Maximized && ResizeMode == ResizeMode.CanResize)
                {
                    // Coordinates are relative to the window's top-left. For left and top sides
                    // the offset is the distance from the window edge to the pointer; for right
                    // and bottom sides it is the distance from the pointer to the far edge.
                    // Example: with Width 800, a press on the right border at X 796 gives an X
                    // offset of 4; a press on the left border at X 3 gives 3.
                    Point cursorPosition = e.GetPosition(this);
                    Point tempCursorOffset = new Point();
                    switch (borderEdge)
                    {
                        case WindowBorderEdge.Left:
                            tempCursorOffset.X = cursorPosition.X;
                            break;
                        case WindowBorderEdge.TopLeft:
                            tempCursorOffset.X = cursorPosition.X;
                            tempCursorOffset.Y = cursorPosition.Y;
                            break;
                        case WindowBorderEdge.Top:
                            tempCursorOffset.Y = cursorPosition.Y;
                            break;
                        case WindowBorderEdge.TopRight:
                            tempCursorOffset.X = Width - cursorPosition.X;
                            tempCursorOffset.Y = cursorPosition.Y;
                            break;
                        case WindowBorderEdge.Right:
                            tempCursorOffset.X = Width - cursorPosition.X;
                            break;
                        case WindowBorderEdge.BottomRight:
                            tempCursorOffset.X = Width - cursorPosition.X;
                            tempCursorOffset.Y = Height - cursorPosition.Y;
                            break;
                        case WindowBorderEdge.Bottom:
                            tempCursorOffset.Y = Height - cursorPosition.Y;
                            break;
                        case WindowBorderEdge.BottomLeft:
                            tempCursorOffset.X = cursorPosition.X;
                            tempCursorOffset.Y = Height - cursorPosition.Y;
                            break;
                        default:
                            break;
                    }

                    cursorOffset = tempCursorOffset;
                    // Capture keeps MouseMove flowing to this thin border even when the pointer
                    // leaves it mid-drag, and border.IsMouseCaptured is the move handler's sign
                    // that a resize is in progress.
                    border.CaptureMouse();
                }
            };

            border.MouseMove += (sender, e) =>
            {
                if (WindowState != WindowState.Maximized && border.IsMouseCaptured && ResizeMode == ResizeMode.CanResize)
                {
                    Point cursorPosition = e.GetPosition(this);

                    // xLeft and yTop are how far the left or top edge must shift; xRight and
                    // yBottom are the new width or height when dragging the right or bottom side.
                    // Example: with a left offset of 3, a pointer at X -17 gives xLeft -20, so
                    // Left moves 20 left and Width grows by 20. With a right offset of 4, a
                    // pointer at X 850 gives Width 854.
                    double xLeft = cursorPosition.X - cursorOffset.X;
                    double xRight = cursorPosition.X + cursorOffset.X;
                    double yTop = cursorPosition.Y - cursorOffset.Y;
                    double yBottom = cursorPosition.Y + cursorOffset.Y;
                    // Width floor that keeps the caption icon, text and button panel visible, plus
                    // 100 units of slack; it uses their current ActualWidth, so it shifts as the
                    // caption contents change.
                    double minWidthForVisibleHeaderButtons = captionIcon.ActualWidth + captionStackPanel.ActualWidth + captionText.ActualWidth + 100;

                    switch (borderEdge)
                    {
                        case WindowBorderEdge.Left:
                            // A step that would cross the floor is dropped whole rather than
                            // clamped, so the edge stops at its last allowed position.
                            if (Width - xLeft > minWidthForVisibleHeaderButtons)
                            {
                                Left += xLeft;
                                Width -= xLeft;
                            }
                            break;
                        case WindowBorderEdge.TopLeft:
                            if (Width - xLeft > minWidthForVisibleHeaderButtons)
                            {
                                Left += xLeft;
                                Width -= xLeft;

                                // The vertical change is applied only if the horizontal one
                                // passed, so the corner stops moving vertically too while the
                                // width is at its floor; the strict comparison also rejects a
                                // height exactly equal to MinHeight.
                                if (Height - yTop > MinHeight)
                                {
                                    Top += yTop;
                                    Height -= yTop;
                                }
                            }
                            break;
                        case WindowBorderEdge.Top:
                            if (Height - yTop > MinHeight)
                            {
                                Top += yTop;
                                Height -= yTop;
                            }
                            break;
                        case WindowBorderEdge.TopRight:
                            if (xRight > minWidthForVisibleHeaderButtons)
                            {
                                Width = xRight;
                                if (Height - yTop > MinHeight)
                                {
                                    Top += yTop;
                                    Height -= yTop;
                                }
                            }
                            break;
                        case WindowBorderEdge.Right:
                            {
                                if (xRight > minWidthForVisibleHeaderButtons)
                                {
                                    Width = xRight;
                                }
                            }
                            break;
                        case WindowBorderEdge.BottomRight:
                            {
                                if (xRight > minWidthForVisibleHeaderButtons)
                                {
                                    Width = xRight;
                                    // As with the other corners, the height follows only when the
                                    // width step is accepted.
                                    if (yBottom > MinHeight)
                                        Height = yBottom;
                                }
                            }
                            break;
                        case WindowBorderEdge.Bottom:
                            {
                                if (yBottom > MinHeight)
                                    Height = yBottom;
                            }
                            break;
                        case WindowBorderEdge.BottomLeft:
                            {
                                if (Width - xLeft > minWidthForVisibleHeaderButtons)
                                {
                                    Left += xLeft;
                                    Width -= xLeft;
                                    if (yBottom > MinHeight)
                                        Height = yBottom;
                                }
                            }
                            break;
                    }
                }
            };

            border.MouseLeftButtonUp += (sender, e) =>
            {
                // Utility windows never take capture at press, so they return before releasing.
                if (IsUtilityWindow)
                {
                    border.Cursor = Cursors.Arrow;
                    return;
                }
                border.ReleaseMouseCapture();
            };
        }

        /// <summary>
        /// The caption part is optional here; without it the window cannot be moved or maximized
        /// from the caption.
        /// </summary>
        private void RegisterCaption()
        {
            caption = (FrameworkElement)GetTemplateChild("PART_WindowCaption");

            if (caption != null)
            {
                caption.MouseLeftButtonDown += (sender, e) =>
                {
                    // Recorded on every press, including the first click of a double-click, before
                    // any state change: the press's height on the screen, in the window's units.
                    restoreTop = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(PointToScreen(e.GetPosition(this))).Y;
                    // Double-click toggles only when the window can maximize: ResizeMode
                    // CanMinimize or NoResize, or IsFixedDimension, blocks it. The margin is set
                    // here so the shadow changes at once, and SizeChanged sets the same values
                    // afterwards.
                    if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left
                                && ResizeMode != ResizeMode.CanMinimize
                                && ResizeMode != ResizeMode.NoResize && !IsFixedDimension)
                    {
                        if (WindowState != WindowState.Maximized)
                        {
                            WindowState = WindowState.Maximized;
                            windowShadowGrid.Margin = new Thickness(0);
                        }
                        else
                        {
                            WindowState = WindowState.Normal;
                            windowShadowGrid.Margin = new Thickness(GridShadowMargin);
                        }
                    }
                };

                caption.MouseMove += (sender, e) =>
                {
                    // DragMove needs the left button held, which the first condition guarantees;
                    // the open-menu flag stops a drag from starting while the caption menu is up.
                    if (e.LeftButton == MouseButtonState.Pressed && caption.IsMouseOver && !borderContextMenuOpened)
                    {
                        // Dragging a maximized window first restores it and sets Top to the press's
                        // screen height less 10 (a press at Y 15 gives Top 5); DragMove then follows
                        // the pointer from there.
                        if (WindowState == WindowState.Maximized)
                        {
                            windowShadowGrid.Margin = new Thickness(0);
                            WindowState = WindowState.Normal;
                            Top = restoreTop - 10;
                            DragMove();
                        }

                        else if (WindowState == WindowState.Normal)
                        {
                            windowShadowGrid.Margin = new Thickness(GridShadowMargin);
                            DragMove();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Any size change, including one caused by a WindowState change, re-derives the chrome
        /// from the current state. This is the one place where borders, buttons and menu items are
        /// shown or hidden; Minimized matches neither branch and gets only the icon rule.
        /// </summary>
        private void RegisterWindowSizeChanged()
        {
            this.SizeChanged += (sender, e) =>
            {
                if (WindowState == WindowState.Normal)
                {
                    windowShadowGrid.Margin = new Thickness(GridShadowMargin);
                    // With IsFixedDimension the maximize and restore buttons and the whole caption
                    // menu are hidden instead, and the borders keep their template visibility.
                    if (!IsFixedDimension)
                    {
                        borderTop.Visibility = Visibility.Visible;
                        borderTopLeft.Visibility = Visibility.Visible;
                        borderTopRight.Visibility = Visibility.Visible;
                        borderLeft.Visibility = Visibility.Visible;
                        borderRight.Visibility = Visibility.Visible;
                        borderBottom.Visibility = Visibility.Visible;
                        borderBottomLeft.Visibility = Visibility.Visible;
                        borderBottomRight.Visibility = Visibility.Visible;

                        // Utility windows use Hidden, which keeps the buttons' layout space, while
                        // the Hides flags use Collapsed, which frees it.
                        if (IsUtilityWindow)
                        {
                            maximizeButton.Visibility = Visibility.Hidden;
                            minimizeButton.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            maximizeButton.Visibility = HidesMaximizeButton ? Visibility.Collapsed : Visibility.Visible;
                            minimizeButton.Visibility = HidesMinimizeButton ? Visibility.Collapsed : Visibility.Visible;
                        }

                        restoreButton.Visibility = Visibility.Hidden;

                        maximizeMenu.IsEnabled = true;
                        restoreMenu.IsEnabled = false;
                    }
                    else
                    {
                        maximizeButton.Visibility = Visibility.Hidden;
                        restoreButton.Visibility = Visibility.Hidden;
                        captionContextMenu.Visibility = Visibility.Hidden;
                    }

                    // Menu items are matched by Header text, so these rules reach them only when
                    // the template gives them exactly the headers Maximize and Minimize; OfType
                    // skips entries that are not MenuItem, such as separators.
                    foreach (var item in captionContextMenu.Items.OfType<MenuItem>())
                    {
                        if (item.Header.Equals("Maximize"))
                        {
                            item.IsEnabled = !HidesMaximizeButton && !IsUtilityWindow;
                        }

                        if (item.Header.Equals("Minimize"))
                        {
                            item.IsEnabled = !HidesMinimizeButton && !IsUtilityWindow;
                        }
                    }

                    // Runs after the header loop, so a hidden minimize button leaves its menu
                    // entry disabled whatever the loop set.
                    if (minimizeButton.Visibility != Visibility.Visible)
                    {
                        minimizeMenu.IsEnabled = false;
                    }

                    if (maximizeButton.Visibility != Visibility.Visible)
                    {
                        maximizeMenu.IsEnabled = false;
                    }
                }
                else if (WindowState == WindowState.Maximized)
                {
                    // When maximized, the borders are hidden so they cannot resize and the restore
                    // button replaces the maximize button. The menu then offers Restore and
                    // Minimize but not Maximize.
                    windowShadowGrid.Margin = new Thickness(0);
                    if (!IsFixedDimension)
                    {
                        borderTop.Visibility = Visibility.Hidden;
                        borderTopLeft.Visibility = Visibility.Hidden;
                        borderTopRight.Visibility = Visibility.Hidden;
                        borderLeft.Visibility = Visibility.Hidden;
                        borderRight.Visibility = Visibility.Hidden;
                        borderBottom.Visibility = Visibility.Hidden;
                        borderBottomLeft.Visibility = Visibility.Hidden;
                        borderBottomRight.Visibility = Visibility.Hidden;

                        maximizeButton.Visibility = Visibility.Hidden;
                        restoreButton.Visibility = Visibility.Visible;

                        maximizeMenu.IsEnabled = false;
                        restoreMenu.IsEnabled = true;
                        minimizeMenu.IsEnabled = true;
                    }
                    else
                    {
                        maximizeButton.Visibility = Visibility.Hidden;
                        restoreButton.Visibility = Visibility.Hidden;
                        captionContextMenu.Visibility = Visibility.Hidden;
                    }
                }

                // Applied on each size change and never reversed, so clearing HidesIcon later does
                // not bring the icon back.
                if (HidesIcon)
                {
                    captionIcon.Visibility = Visibility.Hidden;
                }

            };
        }

        private void RegisterCloseButton()
        {
            if (closeButton != null)
                closeButton.Click += (sender, e) =>
                {
                    Close();
                };

            if (closeMenu != null)
                closeMenu.Click += (sender, e) =>
                {
                    Close();
                };
        }

        /// <summary>
        /// The button toggles between Normal and Maximized. The menu item only maximizes from
        /// Normal and does nothing when the window is minimized or already maximized.
        /// </summary>
        private void RegisterMaximizeButton()
        {
            if (maximizeButton != null)
                maximizeButton.Click += (sender, e) =>
                {
                    if (WindowState == WindowState.Normal)
                        WindowState = WindowState.Maximized;

                    else
                        WindowState = WindowState.Normal;
                };

            if (maximizeMenu != null)
                maximizeMenu.Click += (sender, e) =>
                {
                    if (WindowState == WindowState.Normal)
                        WindowState = WindowState.Maximized;
                };
        }

        /// <summary>
        /// The restore button toggles the same way as the maximize button; its menu entry acts only
        /// when the window is maximized.
        /// </summary>
        private void RegisterRestoreButton()
        {
            if (restoreButton != null)
                restoreButton.Click += (sender, e) =>
                {
                    if (WindowState == WindowState.Normal)
                        WindowState = WindowState.Maximized;
                    else
                        WindowState = WindowState.Normal;
                };

            if (restoreMenu != null)
                restoreMenu.Click += (sender, e) =>
                {
                    if (WindowState == WindowState.Maximized)
                        WindowState = WindowState.Normal;
                };
        }

        private void RegisterMinimizeButton()
        {
            if (minimizeButton != null)
                minimizeButton.Click += (sender, e) =>
                {
                    WindowState = WindowState.Minimized;
                };

            if (minimizeMenu != null)
                minimizeMenu.Click += (sender, e) =>
                {
                    WindowState = WindowState.Minimized;
                };
        }

        /// <summary>
        /// Fills the maximize position and size in the MINMAXINFO at lParam with the nearest
        /// monitor's work area, measured from that monitor's top-left corner. Example: a 1920x1080
        /// monitor with a 40-pixel taskbar along the bottom has work area 0,0-1920,1040, giving
        /// position 0,0 and size 1920x1040. A 60-pixel taskbar on the left gives position 60,0 and
        /// size 1860x1080.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            // If no monitor handle comes back, the structure is written back unchanged, leaving
            // the system's own values.
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);

                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;

                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs((rcWorkArea.right - rcWorkArea.left));
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // Copies the edited structure back into the caller's buffer; without this the new
            // values would be lost.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled. Every other message leaves handled false so
        /// normal processing still runs, and the 0 return matters only for the handled message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:/* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
