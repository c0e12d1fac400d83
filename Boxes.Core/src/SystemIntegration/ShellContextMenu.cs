/*
 * Shows Explorer's own context menu for a file or folder and runs the chosen command, all
 * synchronously on the caller's thread. ShowFor goes from path to PIDL, binds to the parent folder
 * and asks it for the item's IContextMenu. It then fills a native popup menu and tracks it; any
 * failing step returns false, and the finally block releases every handle and COM object acquired.
 * While the menu is open, MenuMessageForwarding swaps the owner's window procedure so
 * IContextMenu3 can fill and draw submenus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Boxes.Core.SystemIntegration;

/// <summary>
/// 在光标处弹出资源管理器自己的右键菜单（含第三方扩展），并执行用户选中的命令。
/// 路径 → PIDL → 父文件夹的 IShellFolder → 条目的 IContextMenu → 填进弹出菜单 → TrackPopupMenuEx → InvokeCommand。
/// </summary>
[SupportedOSPlatform("windows")]
public static class ShellContextMenu
{
    /// <summary>
    /// Ids start at 1 so that a return of 0 from TrackPopupMenuEx can mean that nothing was picked.
    /// </summary>
    const uint FirstCommandId = 1;
    /// <summary>
    /// Upper bound of the id range the menu handler may assign.
    /// </summary>
    const uint LastCommandId = 0x7FFF;
    const uint CMF_NORMAL = 0x0;
    const uint TPM_RIGHTBUTTON = 0x0002;
    const uint TPM_RETURNCMD = 0x0100;
    const int SW_SHOWNORMAL = 1;
    const int GWLP_WNDPROC = -4;
    const uint WM_DRAWITEM = 0x002B;
    const uint WM_MEASUREITEM = 0x002C;
    const uint WM_INITMENUPOPUP = 0x0117;
    const uint WM_MENUCHAR = 0x0120;

    /// <summary>
    /// 为 <paramref name="path"/> 弹出外壳菜单，属主为 <paramref name="owner"/>。菜单建好、即将显示时调用
    /// <paramref name="onShown"/>；本方法阻塞到菜单关闭（并执行完所选命令）才返回 true。建不出菜单时返回 false。
    /// </summary>
    public static bool ShowFor(IntPtr owner, string path, Action onShown)
    {
        if (!File.Exists(path) && !Directory.Exists(path)) return false;
        // A nonzero HRESULT means no PIDL exists, so nothing needs freeing yet; the try and
        // finally begin only after this point.
        if (SHParseDisplayName(Path.GetFullPath(path), IntPtr.Zero, out var pidl, 0, out _) != 0) return false;

        IShellFolder? parent = null;
        IContextMenu? contextMenu = null;
        var menu = IntPtr.Zero;
        try
        {
            // child 指向 pidl 内部的最后一段，随 pidl 一起释放。
            var shellFolderId = typeof(IShellFolder).GUID;
            if (SHBindToParent(pidl, ref shellFolderId, out parent, out var child) != 0) return false;
            var contextMenuId = typeof(IContextMenu).GUID;
            // A single child PIDL is passed, so the menu covers exactly this item.
            if (parent.GetUIObjectOf(owner, 1, [child], ref contextMenuId, IntPtr.Zero, out contextMenu) != 0) return false;

            menu = CreatePopupMenu();
            if (menu == IntPtr.Zero) return false;
            // Only failure HRESULTs are negative, so any non-negative return counts as success.
            if (contextMenu.QueryContextMenu(menu, 0, FirstCommandId, LastCommandId, CMF_NORMAL) < 0) return false;

            GetCursorPos(out var cursor);
            // 属主不在前台时，点菜单外面菜单不会关。
            SetForegroundWindow(owner);
            // 「发送到」「打开方式」等子菜单在弹出时才由 IContextMenu3 填充，所以菜单显示期间把属主收到的菜单消息转给它。
            using var forwarding = contextMenu is IContextMenu3 menu3 ? new MenuMessageForwarding(owner, menu3) : null;
            // Runs after the forwarding hook is in place and right before tracking, which blocks
            // until the menu closes.
            onShown();
            // TPM_RETURNCMD makes the call return the chosen id instead of posting WM_COMMAND; 0
            // means the menu was dismissed.
            var picked = TrackPopupMenuEx(menu, TPM_RETURNCMD | TPM_RIGHTBUTTON, cursor.X, cursor.Y, owner, IntPtr.Zero);
            // A dismissed menu skips the command. A picked id of 5 becomes offset 4 because ids
            // were numbered from 1.
            if (picked >= FirstCommandId)
            {
                var invoke = new CMINVOKECOMMANDINFO
                {
                    cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFO>(),
                    hwnd = owner,
                    lpVerb = (IntPtr)(picked - FirstCommandId),   // 命令偏移，而不是动词字符串
                    nShow = SW_SHOWNORMAL,
                };
                contextMenu.InvokeCommand(ref invoke);
            }
            return true;
        }
        finally
        {
            // Runs for every return after the PIDL exists. The forwarding hook is already disposed
            // when the try block ends, before contextMenu is released here.
            if (menu != IntPtr.Zero) DestroyMenu(menu);
            if (contextMenu is not null) Marshal.ReleaseComObject(contextMenu);
            if (parent is not null) Marshal.ReleaseComObject(parent);
            Marshal.FreeCoTaskMem(pidl);
        }
    }

    /// <summary>子类化属主窗口的窗口过程：菜单消息先交 <see cref="IContextMenu3.HandleMenuMsg2"/>，其余照旧；Dispose 时还原。</summary>
    sealed class MenuMessageForwarding : IDisposable
    {
        readonly IntPtr _owner;
        readonly IContextMenu3 _menu;
        readonly WndProc _hook;   // 字段持有委托，菜单显示期间不被回收
        readonly IntPtr _previous;

        public MenuMessageForwarding(IntPtr owner, IContextMenu3 menu)
        {
            _owner = owner;
            _menu = menu;
            _hook = Hook;
            // The old procedure is kept so that unhandled messages, and Dispose, can go back to
            // it.
            _previous = SetWndProc(owner, Marshal.GetFunctionPointerForDelegate(_hook));
        }

        IntPtr Hook(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam)
        {
            // Only the four menu messages go to the handler, and its result is returned only when
            // it reports S_OK (0). Every other return, and every other message, goes to the
            // previous procedure.
            if (message is WM_INITMENUPOPUP or WM_DRAWITEM or WM_MEASUREITEM or WM_MENUCHAR
                && _menu.HandleMenuMsg2(message, wParam, lParam, out var result) == 0)
                return result;
            return CallWindowProc(_previous, hwnd, message, wParam, lParam);
        }

        public void Dispose() => SetWndProc(_owner, _previous);

        /// <summary>
        /// SetWindowLongPtrW is exported only by 64-bit user32, so 32-bit processes use
        /// SetWindowLongW with the pointer cast to int.
        /// </summary>
        static IntPtr SetWndProc(IntPtr hwnd, IntPtr proc) => IntPtr.Size == 8
            ? SetWindowLongPtr(hwnd, GWLP_WNDPROC, proc)
            : SetWindowLong(hwnd, GWLP_WNDPROC, (int)proc);
    }

    /// <summary>
    /// Managed form of the native window procedure, so the hook can be turned into a function
    /// pointer.
    /// </summary>
    delegate IntPtr WndProc(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Field order matches the native structure; cbSize must be set to the marshaled size before
    /// InvokeCommand.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct CMINVOKECOMMANDINFO
    {
        public int cbSize;
        public int fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        public IntPtr lpParameters;
        public IntPtr lpDirectory;
        public int nShow;
        public int dwHotKey;
        public IntPtr hIcon;
    }

    /// <summary>只声明到 GetUIObjectOf 为止：前面的方法只为占住虚表里的位置，不调用。</summary>
    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellFolder
    {
        [PreserveSig] int ParseDisplayName(IntPtr hwnd, IntPtr bindingContext, [MarshalAs(UnmanagedType.LPWStr)] string displayName,
            out uint eaten, out IntPtr pidl, ref uint attributes);
        [PreserveSig] int EnumObjects(IntPtr hwnd, uint flags, out IntPtr enumIdList);
        [PreserveSig] int BindToObject(IntPtr pidl, IntPtr bindingContext, ref Guid riid, out IntPtr result);
        [PreserveSig] int BindToStorage(IntPtr pidl, IntPtr bindingContext, ref Guid riid, out IntPtr result);
        [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        [PreserveSig] int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr result);
        [PreserveSig] int GetAttributesOf(uint count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] pidls, ref uint attributes);
        [PreserveSig] int GetUIObjectOf(IntPtr hwndOwner, uint count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] pidls,
            ref Guid riid, IntPtr reserved, [MarshalAs(UnmanagedType.Interface)] out IContextMenu result);
    }

    /// <summary>只声明到 InvokeCommand 为止（GetCommandString 在它之后，用不到）。</summary>
    [ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IContextMenu
    {
        [PreserveSig] int QueryContextMenu(IntPtr menu, uint indexMenu, uint firstCommand, uint lastCommand, uint flags);
        [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFO info);
    }

    /// <summary>IContextMenu3 的虚表依次是 IContextMenu、IContextMenu2 的方法，再是 HandleMenuMsg2；只调用最后这个。</summary>
    [ComImport, Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IContextMenu3
    {
        [PreserveSig] int QueryContextMenu(IntPtr menu, uint indexMenu, uint firstCommand, uint lastCommand, uint flags);
        [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFO info);
        [PreserveSig] int GetCommandString(UIntPtr command, uint type, IntPtr reserved, IntPtr name, uint length);
        [PreserveSig] int HandleMenuMsg(uint message, IntPtr wParam, IntPtr lParam);
        [PreserveSig] int HandleMenuMsg2(uint message, IntPtr wParam, IntPtr lParam, out IntPtr result);
    }

    /// <summary>
    /// Returns an HRESULT. On success the shell allocates the PIDL, and ShowFor frees it with
    /// FreeCoTaskMem.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern int SHParseDisplayName(string name, IntPtr bindingContext, out IntPtr pidl, uint attributesIn, out uint attributesOut);

    [DllImport("shell32.dll")]
    static extern int SHBindToParent(IntPtr pidl, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellFolder folder, out IntPtr childPidl);

    [DllImport("user32.dll")]
    static extern IntPtr CreatePopupMenu();

    [DllImport("user32.dll")]
    static extern bool DestroyMenu(IntPtr menu);

    [DllImport("user32.dll")]
    static extern uint TrackPopupMenuEx(IntPtr menu, uint flags, int x, int y, IntPtr hwnd, IntPtr tpmParams);

    [DllImport("user32.dll")]
    static extern bool GetCursorPos(out POINT point);

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hwnd);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr value);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    static extern IntPtr SetWindowLong(IntPtr hwnd, int index, int value);

    [DllImport("user32.dll", EntryPoint = "CallWindowProcW")]
    static extern IntPtr CallWindowProc(IntPtr previous, IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);
}
