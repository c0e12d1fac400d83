/*
 * Hidden, zero-size, transparent window that shows a shell context menu for a target path once it
 * has loaded. It records "ok" through a callback passed to the menu, or "fallback" when the menu
 * reports it was not shown or throws. It then closes itself.
 */
using System.Windows;
using Boxes.Core.Storage;
using Boxes.Core.SystemIntegration;

namespace Boxes.App;

/// <summary>
/// --show-shell-menu 进程的隐藏托体：挂 Shell 方案，右键菜单独立出现。
/// 菜单结束即关闭窗口。
/// </summary>
public sealed class ShellMenuHostWindow : Window
{
    private readonly string _targetPath;

    public ShellMenuHostWindow(string targetPath)
    {
        _targetPath = targetPath;

        Width = 0;
        Height = 0;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        ShowInTaskbar = false;
        ShowActivated = false;
        Title = "桌鱼 菜单";

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // This window's handle is passed as the owner of the shell menu.
        var ownerHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        var shown = false;
        try
        {
            shown = ShellContextMenu.ShowFor(ownerHwnd, _targetPath,
                () => AppDataStore.WriteShellMenuResult("ok"));
        }
        catch
        {
            // Any exception is treated as the menu not being shown, so a "fallback" result is
            // still written.
            shown = false;
        }

        if (!shown)
        {
            AppDataStore.WriteShellMenuResult("fallback");
        }

        // Runs once ShowFor has returned or thrown, whatever the outcome.
        Close();
    }
}
