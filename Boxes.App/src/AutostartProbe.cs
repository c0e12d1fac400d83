/*
 * Checks the packaged autostart API from a command-line path. It logs the package identity, the
 * process path and the initial state, then enables autostart and logs the result. Unless the
 * second argument is "keep", it disables autostart again. All results go to the app log, and
 * nothing is returned to the caller.
 */
using Boxes.Core.Storage;
using Boxes.Core.SystemIntegration;
using Boxes.Settings.SystemIntegration;

namespace Boxes.App;

/// <summary>
/// 自启探针：用于验证 StartupTask 真实 API 是否走通。
/// 仅打包环境有意义；从命令行显式触发，不进托盘/菜单，不可能被 UI 误跑。
/// </summary>
public static class AutostartProbe
{
    public static void Run(string[] args)
    {
        // 探针绝不能在便携环境里碰自启
        if (!PackageIdentity.IsPackaged)
        {
            AppDataStore.AppendLog("[自启探针] 未打包环境，跳过（避免翻转便携版自启）");
            return;
        }

        AppDataStore.AppendLog($"[自启探针] 包标识: {PackageIdentity.Probe()}");
        AppDataStore.AppendLog($"[自启探针] 进程路径: {Environment.ProcessPath}");
        // Comparing to true means both a false and a null result are logged as "Disabled/other".
        AppDataStore.AppendLog($"[自启探针] StartupTask 初始状态: {(AutostartService.IsEnabled() == true ? "Enabled" : "Disabled/other")}");

        AutostartService.SetEnabled(true);
        AppDataStore.AppendLog($"[自启探针] SetEnabled(true) 后: {AutostartService.IsEnabled()}");

        // Only the second element is compared, case-sensitively, and args[0] is not inspected
        // here.
        if (args.Length >= 2 && args[1] == "keep")
        {
            AppDataStore.AppendLog("[自启探针] keep 模式：保留启用状态，交由外部观测与清理");
            return;
        }

        // 自动化验证环境需可复位
        AutostartService.SetEnabled(false);
        AppDataStore.AppendLog($"[自启探针] SetEnabled(false) 后: {AutostartService.IsEnabled()}");
        AppDataStore.AppendLog("[自启探针] 完成");
    }
}
