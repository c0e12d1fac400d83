/*
 * Routes autostart by packaging. Without a package identity it uses AutostartManager's Run value;
 * with one it blocks on the Windows StartupTask API. StartupTask failures are logged and
 * swallowed, so IsEnabled yields null and SetEnabled leaves the state as it was.
 */
using Boxes.Core.Storage;
using Boxes.Core.SystemIntegration;
using Windows.ApplicationModel;

namespace Boxes.Settings.SystemIntegration;

/// <summary>
/// 开机自启的统一入口：打包版走 Windows 的 StartupTask（用户可在任务管理器里看到并关掉），
/// 便携版走 <see cref="AutostartManager"/> 的注册表 Run 值。
/// </summary>
public static class AutostartService
{
    /// <summary>包清单里 StartupTask 扩展的 TaskId，两处必须一致。</summary>
    const string StartupTaskId = "ZhuoYuStartup";

    /// <summary>是否已设为开机启动；打包版读不到 StartupTask 状态时为 null。</summary>
    public static bool? IsEnabled()
    {
        if (!PackageIdentity.IsPackaged) return AutostartManager.IsEnabled();
        try
        {
            // The WinRT async call is waited on synchronously, which blocks the calling thread
            // until it completes.
            var task = StartupTask.GetAsync(StartupTaskId).AsTask().GetAwaiter().GetResult();
            return task.State is StartupTaskState.Enabled or StartupTaskState.EnabledByPolicy;
        }
        catch (Exception ex)
        {
            AppDataStore.AppendLog($"读取 StartupTask 失败: {ex.Message}");
            return null;
        }
    }

    /// <summary>打开或关闭开机启动。<see cref="AutostartManager.WritesSuppressed"/> 为 true 时什么也不写。</summary>
    public static void SetEnabled(bool enabled)
    {
        // Checked here as well because the packaged branch never reaches
        // AutostartManager.SetEnabled, which has its own check.
        if (AutostartManager.WritesSuppressed) return;
        if (!PackageIdentity.IsPackaged)
        {
            AutostartManager.SetEnabled(enabled);
            return;
        }
        try
        {
            var task = StartupTask.GetAsync(StartupTaskId).AsTask().GetAwaiter().GetResult();
            // 用户或策略关掉的任务不能由程序打开，RequestEnableAsync 会如实返回那个状态。
            if (enabled) task.RequestEnableAsync().AsTask().GetAwaiter().GetResult();
            else task.Disable();
        }
        catch (Exception ex)
        {
            AppDataStore.AppendLog($"设置 StartupTask 失败: {ex.Message}");
        }
    }
}
