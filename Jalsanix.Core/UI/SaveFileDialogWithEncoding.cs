/*
 * Shows the Win32 save-file dialog through P/Invoke and adds export options to it. The additions
 * are a field-separator drop-down, a field-qualifier drop-down with their two labels, and an
 * "Include column names" checkbox. ShowDialog copies FileName, Filter and DefaultExt into an
 * OPENFILENAME struct, records the screen, and calls GetSaveFileName with HookProc as the hook.
 * During the call the dialog sends HookProc WM_INITDIALOG, where the dialog is centred, enlarged
 * and given the new controls, seeded from Separator and Qualifier. It later sends WM_DESTROY,
 * where the choices are read back into Separator, Qualifier and IncludeColumnNames and the
 * controls are destroyed. Callers set the properties before ShowDialog and read them after it
 * returns.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;

namespace Jalsanix.Core.UI
{
    /// <summary>
    /// Provides a way to have a standard Save File dialog with encoding controls
    /// </summary>
    public class SaveFileDialogWithEncoding
    {
        /// <summary>
        /// Default file extension, e.g. "csv"
        /// </summary>
        public string DefaultExt { get; set; }

        /// <summary>
        /// File type filter, e.g. "Comma separated files|*.csv|All files|*.*"
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// The name of the file, e.g. c:\myfolder\myfile.csv
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The separator that the user chose
        /// </summary>
        public FieldSeparator Separator { get; set; }

        /// <summary>
        /// The field qualifier the user chose. Its value also seeds the qualifier drop-down when
        /// the dialog opens.
        /// </summary>
        public FieldQualifier Qualifier { get; set; }

        /// <summary>
        /// Whether to include column names
        /// </summary>
        public bool IncludeColumnNames { get; set; }

        /// <summary>
        /// Shows the Save File dialog
        /// </summary>
        /// <returns>Whether the user chose a file path</returns>
        public DialogResult ShowDialog(System.IntPtr windowPtr)
        {
            // The struct is built fresh for each call, and all fields not set below stay zero or
            // null.
            OPENFILENAME ofn = new OPENFILENAME();
            // The size is measured from the managed layout and tells the API which version of the
            // struct it is receiving.
            ofn.lStructSize = Marshal.SizeOf(ofn);
            // The common dialog expects filter pairs separated by null characters and ended by a
            // double null. For example, "CSV|*.csv" becomes "CSV\0*.csv\0", and marshalling adds
            // the final terminator.
            ofn.lpstrFilter = Filter.Replace('|', '\0') + "\0";
            // The padding makes the buffer long enough for the path the user picks. nMaxFile takes
            // its size from the padded string.
            ofn.lpstrFile = FileName + new string(' ', 512);
            ofn.nMaxFile = ofn.lpstrFile.Length;
            // The file-title buffer is padded the same way as the path buffer, starting from just
            // the file name.
            ofn.lpstrFileTitle = System.IO.Path.GetFileName(FileName) + new string(' ', 512);
            ofn.nMaxFileTitle = ofn.lpstrFileTitle.Length;
            ofn.lpstrTitle = "Save file as";
            ofn.lpstrDefExt = DefaultExt;

            // A zero handle falls back to the process's main window as the dialog owner.
            if (IntPtr.Zero == windowPtr)
            {
                ofn.hwndOwner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            }
            else
            {
                ofn.hwndOwner = windowPtr;
            }
            // The screen is looked up from windowPtr as passed. HookProc centres the dialog on
            // this screen's bounds.
            m_ActiveScreen = Screen.FromHandle(windowPtr);

            // The enable-hook flag is what makes the dialog call lpfnHook. The explorer flag gives
            // the Explorer-style dialog, whose hook receives a child window, which is why HookProc
            // uses GetParent.
            ofn.Flags = OFN_EXPLORER | OFN_NOTESTFILECREATE | OFN_ENABLEHOOK | OFN_HIDEREADONLY | OFN_OVERWRITEPROMPT | OFN_PATHMUSTEXIST;
            // The delegate is bound to this instance, so HookProc's writes to Separator, Qualifier
            // and IncludeColumnNames land on the object the caller reads afterwards.
            ofn.lpfnHook = new OFNHookProcDelegate(HookProc);

            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Subtracting 12 drops the last three 4-byte fields (pvReserved, dwReserved,
                // FlagsEx) from the size reported on non-NT platforms.
                ofn.lStructSize -= 12;
            }

            // A false result means either that the user cancelled or that the dialog failed.
            // CommDlgExtendedError tells the two apart: zero means cancel, anything else becomes
            // an exception.
            if (GetSaveFileName(ref ofn) == false)
            {
                int iError = CommDlgExtendedError();
                if (iError != 0)
                {
                    throw new ApplicationException("Couldn't show file open dialog - " + iError.ToString());
                }
                return DialogResult.Cancel;
            }
            // The marshaller copies the chosen path back into the struct's string, and it replaces
            // FileName only on OK.
            FileName = ofn.lpstrFile;
            return DialogResult.OK;
        }

        /// <summary>
        /// Win32 common-dialog flag bits. ShowDialog combines six of them into ofn.Flags.
        /// </summary>
        private const int OFN_ENABLEHOOK = 0x00000020;
        private const int OFN_EXPLORER = 0x00080000;
        private const int OFN_FILEMUSTEXIST = 0x00001000;
        private const int OFN_HIDEREADONLY = 0x00000004;
        private const int OFN_CREATEPROMPT = 0x00002000;
        private const int OFN_NOTESTFILECREATE = 0x00010000;
        private const int OFN_OVERWRITEPROMPT = 0x00000002;
        private const int OFN_PATHMUSTEXIST = 0x00000800;
        /// <summary>
        /// SetWindowPos flags. HookProc uses only SWP_NOZORDER.
        /// </summary>
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        /// <summary>
        /// Window messages handled in HookProc or sent to the added controls.
        /// </summary>
        private const int WM_INITDIALOG = 0x0110;
        private const int WM_DESTROY = 0x0002;
        private const int WM_SETFONT = 0x0030;
        private const int WM_GETFONT = 0x0031;
        /// <summary>
        /// Styles and messages for the added drop-downs and checkbox.
        /// </summary>
        private const int CBS_DROPDOWNLIST = 3;
        private const int CBS_HASSTRINGS = 0x00000200;
        private const int CB_ADDSTRING = 323;
        private const int CB_SETCURSEL = 334;
        private const int CB_GETCURSEL = 327;
        private const int BS_CHECKBOX = 0x00000002;
        private const int BS_AUTOCHECKBOX = 0x00000003;
        private const int BM_GETCHECK = 240;
        private const int BM_SETCHECK = 241;
        private const uint WS_VISIBLE = 0x10000000;
        private const uint WS_CHILD = 0x40000000;
        private const uint WS_TABSTOP = 65536;

        // CDN_FIRST - 0 = minus 601
        private const int CDN_FILEOK = -606;
        private const int WM_NOTIFY = 0x004E;

        /// <summary>
        /// The hook signature that the dialog calls. HookProc matches it.
        /// </summary>
        private delegate int OFNHookProcDelegate(IntPtr hdlg, int msg, int wParam, int lParam);

        /// <summary>
        /// A managed copy of the Win32 OPENFILENAME. Sequential layout keeps the field order the
        /// API reads. CharSet.Auto matches GetSaveFileName's declaration, so the strings are
        /// marshalled at the same character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct OPENFILENAME
        {
            public int lStructSize;
            public IntPtr hwndOwner;
            public int hInstance;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFilter;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrCustomFilter;
            public int nMaxCustFilter;
            public int nFilterIndex;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFile;
            public int nMaxFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFileTitle;
            public int nMaxFileTitle;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrInitialDir;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrTitle;
            public int Flags;
            public short nFileOffset;
            public short nFileExtension;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrDefExt;
            public int lCustData;
            public OFNHookProcDelegate lpfnHook;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpTemplateName;
            public int pvReserved;
            public int dwReserved;
            public int FlagsEx;
        }

        /// <summary>
        /// Declared with ref, In and Out, so the struct travels both ways and lpstrFile comes back
        /// holding the chosen path.
        /// </summary>
        [DllImport(@"Comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetSaveFileName([In,Out] ref OPENFILENAME lpofn);

        /// <summary>
        /// Returns zero after a plain cancel and an error code after a failure. ShowDialog relies
        /// on this distinction.
        /// </summary>
        [DllImport(@"Comdlg32.dll")]
        private static extern int CommDlgExtendedError();

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);

        /// <summary>
        /// Two overloads are declared: the integer lParam serves font, check and selection
        /// messages, and the string lParam lets CB_ADDSTRING pass item text.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int hMenu, IntPtr hInstance, int lpParam);

        /// <summary>
        /// Handles of the added controls. They are set in WM_INITDIALOG and cleared in WM_DESTROY,
        /// and IntPtr.Zero means no control exists.
        /// </summary>
        private IntPtr m_separatorLabelHandle = IntPtr.Zero;
        private IntPtr m_separatorComboHandle = IntPtr.Zero;
        private IntPtr m_headerCheckboxHandle = IntPtr.Zero;

        private IntPtr m_qualifierLabelHandle = IntPtr.Zero;
        private IntPtr m_qualifierComboHandle = IntPtr.Zero;

        /// <summary>
        /// Set by ShowDialog before GetSaveFileName, so it is ready before the hook's first
        /// WM_INITDIALOG.
        /// </summary>
        private System.Windows.Forms.Screen m_ActiveScreen;

        /// <summary>
        /// Runs on the dialog's thread while GetSaveFileName is blocked. hdlg is the hook's child
        /// window, and GetParent gives the visible dialog.
        /// </summary>
        private int HookProc(IntPtr hdlg, int msg, int wParam, int lParam)
        {
            switch (msg)
            {
                case WM_INITDIALOG:
                    // Full screen bounds are used here, not the working area, so the taskbar is
                    // included in the centring.
                    Rectangle workingArea = m_ActiveScreen.Bounds;
                    RECT rc = new RECT();
                    IntPtr parent = GetParent(hdlg);
                    GetWindowRect(parent, ref rc);
                    // This centres the dialog on the active screen. For bounds Left 0 and Right
                    // 1920 with an 800-pixel-wide dialog, x is (1920 - 800) / 2 = 560. On a screen
                    // from 1920 to 3840, x is (5760 - 800) / 2 = 2480, which is 560 past that
                    // screen's left edge.
                    int x = ((workingArea.Right + workingArea.Left) - (rc.Right - rc.Left)) / 2;
                    int y = ((workingArea.Bottom + workingArea.Top) - (rc.Bottom - rc.Top)) / 2;
                    // The width is kept and the height grows by 96 pixels, three 32-pixel rows, to
                    // make room for the added controls. SWP_NOZORDER leaves the z-order alone, so
                    // the insert-after argument of 0 is ignored.
                    SetWindowPos(parent, 0, x, y, rc.Right - rc.Left, rc.Bottom - rc.Top + 32 * 3, SWP_NOZORDER);

                    // Add our separator stuff
                    // Comments are grabbed from the spy in the SDK tools
                    IntPtr bottomComboLeftSide = GetDlgItem(parent, 1089);
                    // The bottom-left corner of dialog control 1089 is the anchor for both labels.
                    // GetWindowRect gives screen coordinates, and ScreenToClient converts them
                    // into the dialog's client coordinates that CreateWindowEx uses for children.
                    RECT bottomComboLeftRect = new RECT();
                    GetWindowRect(bottomComboLeftSide, ref bottomComboLeftRect);
                    POINT bottomComboLeftPoint = new POINT();
                    bottomComboLeftPoint.X = bottomComboLeftRect.Left;
                    bottomComboLeftPoint.Y = bottomComboLeftRect.Bottom;
                    ScreenToClient(parent, ref bottomComboLeftPoint);

                    // Instead of hard-coding a control ID, we could use a bunch of calls within user32.dll
                    // to get the font handle being used. However this approach is much shorter!
                    int hFont = SendMessage(bottomComboLeftSide, WM_GETFONT, 0, 0);

                    // Create the Static text handle.
                    #region Label Handle
                    IntPtr hWndLabel = CreateWindowEx(
                        0,
                        "STATIC",
                        "mylabel",
                        WS_VISIBLE | WS_CHILD | WS_TABSTOP,
                        bottomComboLeftPoint.X,
                        bottomComboLeftPoint.Y + 30 + 15,
                        200, 100,
                        parent,
                        0,
                        System.IntPtr.Zero, 0);
                    // The label's initial window text is replaced here by the visible caption.
                    SetWindowText(hWndLabel, "Field separator:");
                    m_separatorLabelHandle = hWndLabel;

                    // Set the font.
                    SendMessage(hWndLabel, WM_SETFONT, hFont, 0);
                    #endregion Label Handle

                    // Now a label for the qualifier
                    #region Qualifier Label Handle
                    hWndLabel = CreateWindowEx(
                        0,
                        "STATIC",
                        "mylabel2",
                        WS_VISIBLE | WS_CHILD | WS_TABSTOP,
                        bottomComboLeftPoint.X,
                        bottomComboLeftPoint.Y + 60 + 15,
                        200, 100,
                        parent,
                        0,
                        System.IntPtr.Zero, 0);
                    // This label sits 30 pixels below the separator label, matching the 30-pixel
                    // gap between the two drop-downs.
                    SetWindowText(hWndLabel, "Field qualifier:");
                    m_qualifierLabelHandle = hWndLabel;

                    // Set the font.
                    hFont = SendMessage(bottomComboLeftSide, WM_GETFONT, 0, 0);
                    // The font is read again from the same control, so it is the same font as
                    // before.
                    SendMessage(hWndLabel, WM_SETFONT, hFont, 0);
                    #endregion Qualifier Label Handle

                    // Next find the include checkbox
                    IntPtr bottomCheckbox = GetDlgItem(parent, 1136);

                    // Dialog control 1136 is the anchor for the checkbox and both drop-downs. Its
                    // bottom-left corner gives their x position and base y.
                    RECT bottomRect = new RECT();
                    GetWindowRect(bottomCheckbox, ref bottomRect);
                    POINT bottomPoint = new POINT();
                    bottomPoint.X = bottomRect.Left;
                    bottomPoint.Y = bottomRect.Bottom;
                    ScreenToClient(parent, ref bottomPoint);
                    // The right edge of control 1136 sets the width of the new controls:
                    // endPoint.X - bottomPoint.X.
                    POINT endPoint = new POINT();
                    endPoint.X = bottomRect.Right;
                    endPoint.Y = bottomRect.Top;
                    ScreenToClient(parent, ref endPoint);
                    // Now the checkbox
                    #region Checkbox Handle
                    IntPtr hWndCheckbox = CreateWindowEx(
                        0,
                        "Button",
                        "Include column names",
                        WS_VISIBLE | WS_CHILD | WS_TABSTOP | (uint)(BS_AUTOCHECKBOX),
                        bottomPoint.X, bottomPoint.Y + 8 + 8,
                        endPoint.X - bottomPoint.X, 15,
                        parent,
                        0,
                        System.IntPtr.Zero, 0);

                    // Set the font.
                    SendMessage(hWndCheckbox, WM_SETFONT, hFont, 0);

                    // Set the default include check status
                    SendMessage(hWndCheckbox, BM_SETCHECK, 1, 0);

                    // The checkbox always starts checked, whatever IncludeColumnNames held before
                    // the call.
                    m_headerCheckboxHandle = hWndCheckbox;
                    #endregion Checkbox Handle

                    // Finally the combo box. This is tricksy...
                    #region Combobox Handle
                    IntPtr hWndCombo = CreateWindowEx(
                        0,
                        "ComboBox",
                        "separatorCombobox",
                        WS_VISIBLE | WS_CHILD | WS_TABSTOP | (UInt32)(CBS_HASSTRINGS | CBS_DROPDOWNLIST),
                        bottomPoint.X, bottomPoint.Y + 8 + 30,
                        endPoint.X - bottomPoint.X, 100,
                        parent,
                        0,
                        System.IntPtr.Zero, 0);
                    // For a drop-down list the height of 100 also covers the open list, not only
                    // the closed box.
                    SendMessage(hWndCombo, WM_SETFONT, hFont, 0);
                    SendMessage(hWndCombo, CB_ADDSTRING, 0, "Comma");
                    SendMessage(hWndCombo, CB_ADDSTRING, 0, "Tab");
                    SendMessage(hWndCombo, CB_ADDSTRING, 0, "Semicolon");
                    // The combo index and FieldSeparator are cast directly into each other, here
                    // and in WM_DESTROY. The enum's numeric values must therefore be 0, 1 and 2
                    // for Comma, Tab and Semicolon, in that order.
                    SendMessage(hWndCombo, CB_SETCURSEL, (int)this.Separator, 0);

                    m_separatorComboHandle = hWndCombo;
                    #endregion Combobox Handle

                    // Create a combo box for the qualifier
                    #region Qualifier Combobox Handle
                    hWndCombo = CreateWindowEx(
                        0,
                        "ComboBox",
                        "qualifierCombobox",
                        WS_VISIBLE | WS_CHILD | WS_TABSTOP | (UInt32)(CBS_HASSTRINGS | CBS_DROPDOWNLIST),
                        bottomPoint.X, bottomPoint.Y + 8 + 60,
                        endPoint.X - bottomPoint.X, 100,
                        parent,
                        0,
                        System.IntPtr.Zero, 0);
                    // Placed 30 pixels below the separator drop-down, on the same row as the
                    // qualifier label.
                    SendMessage(hWndCombo, WM_SETFONT, hFont, 0);
                    SendMessage(hWndCombo, CB_ADDSTRING, 0, "Double quote");
                    SendMessage(hWndCombo, CB_ADDSTRING, 0, "Single quote");
                    // The same index mapping applies here: FieldQualifier values 0 and 1 must mean
                    // double and single quote.
                    SendMessage(hWndCombo, CB_SETCURSEL, (int)this.Qualifier, 0);

                    m_qualifierComboHandle = hWndCombo;
                    #endregion Qualifier Combobox Handle

                    // All five handles are stored before this break, so WM_DESTROY can find them.
                    break;

                case WM_DESTROY:
                    // Retrieve values before window is hosed
                    if (m_separatorComboHandle != IntPtr.Zero)
                    {
                        // The selection is read before DestroyWindow because it is gone
                        // afterwards. With no selection, CB_GETCURSEL returns -1, which becomes
                        // FieldSeparator -1.
                        this.Separator = (FieldSeparator)SendMessage(m_separatorComboHandle, CB_GETCURSEL, 0, 0);
                        // Clearing the handle after destroying it makes a second WM_DESTROY skip
                        // this block.
                        DestroyWindow(m_separatorComboHandle);
                        m_separatorComboHandle = IntPtr.Zero;
                    }
                    if (m_separatorLabelHandle != IntPtr.Zero)
                    {
                        DestroyWindow(m_separatorLabelHandle);
                        m_separatorLabelHandle = IntPtr.Zero;
                    }

                    if (m_qualifierLabelHandle != IntPtr.Zero)
                    {
                        DestroyWindow(m_qualifierLabelHandle);
                        m_qualifierLabelHandle = IntPtr.Zero;
                    }
                    if (m_qualifierComboHandle != IntPtr.Zero)
                    {
                        // Read-before-destroy works the same way as for the separator, and -1 is
                        // possible in the same case.
                        this.Qualifier = (FieldQualifier)SendMessage(m_qualifierComboHandle, CB_GETCURSEL, 0, 0);
                        DestroyWindow(m_qualifierComboHandle);
                        m_qualifierComboHandle = IntPtr.Zero;
                    }

                    if (m_headerCheckboxHandle != IntPtr.Zero)
                    {
                        // BM_GETCHECK returns 1 only when the box is checked, so any other result
                        // becomes false.
                        this.IncludeColumnNames = 1 == SendMessage(m_headerCheckboxHandle, BM_GETCHECK, 0, 0);
                        DestroyWindow(m_headerCheckboxHandle);
                        m_headerCheckboxHandle = IntPtr.Zero;
                    }
                    
                    break;
            }

            // Returning zero for every message leaves the dialog's default processing in place.
            return 0;
        }

        /// <summary>
        /// Matches the Win32 RECT layout that GetWindowRect fills in screen pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Matches the Win32 POINT layout passed by reference to ScreenToClient.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Converts a screen point to client coordinates of hWnd in place. HookProc applies it to
        /// the corners taken from GetWindowRect before placing child controls.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);
    }
}
