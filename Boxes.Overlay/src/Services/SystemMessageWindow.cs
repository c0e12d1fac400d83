using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Boxes.Overlay.Services;

public sealed class SystemMessageWindow : IDisposable
{
    /// <summary>
    /// A hidden top-level window (no WS_VISIBLE, so no surface or taskbar entry). It is not parented
    /// to HWND_MESSAGE: a message-only window gets no broadcasts, and TaskbarCreated is one.
    /// </summary>
    private HwndSource? _source;
    private readonly uint _taskbarCreatedMessage;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern uint RegisterWindowMessageW(string lpString);

    public event Action? TaskbarCreated;

    public SystemMessageWindow()
    {
        // This returns the same id for every process that registers this string, and 0 if
        // registration fails.
        _taskbarCreatedMessage = RegisterWindowMessageW("TaskbarCreated");
        var parameters = new HwndSourceParameters("Boxes.SystemMessage")
        {
            Width = 0, Height = 0, PositionX = 0, PositionY = 0,
            WindowStyle = 0
        };

        _source = new HwndSource(parameters);

        _source.AddHook(WndProc);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // A failed registration yields 0, so the event is never raised.
        if (_taskbarCreatedMessage != 0 && msg == (int)_taskbarCreatedMessage)
        {
            handled = true;
            TaskbarCreated?.Invoke();
        }

        return IntPtr.Zero;
    }

    public void Dispose()
    {
        // Unhook first so no callback reaches this object while the source is being torn down.
        _source?.RemoveHook(WndProc);
        _source?.Dispose();
        _source = null;
    }
}
