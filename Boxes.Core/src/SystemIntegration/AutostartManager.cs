/*
 * Manages the portable build's per-user Run entry. IsEnabled compares the stored value with the
 * quoted path of the running executable, and SetEnabled writes or removes that value.
 * WritesSuppressed is a process-wide switch that blocks every write.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Boxes.Core.SystemIntegration;

/// <summary>便携版的开机自启：HKCU\...\Run 下名为 <see cref="Brand.AutostartValueName"/> 的值，内容是带引号的程序路径。</summary>
[SupportedOSPlatform("windows")]
public static class AutostartManager
{
    const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>为 true 时不写任何自启设置（截图模式在设置窗口出现前置上）。</summary>
    public static bool WritesSuppressed { get; set; }

    /// <summary>
    /// Quoted so that a path containing spaces runs as one command. IsEnabled compares without
    /// regard to case, so a value that differs only in letter case still counts as enabled.
    /// </summary>
    static string Command => $"\"{Environment.ProcessPath}\"";

    /// <summary>Run 里有本值且指向当前这个程序时为 true。</summary>
    public static bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
        return key?.GetValue(Brand.AutostartValueName) is string value
            && string.Equals(value, Command, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>写入或删除自启值；顺带清掉旧版的 <see cref="Brand.LegacyAutostartValueName"/>。</summary>
    public static void SetEnabled(bool enabled)
    {
        if (WritesSuppressed) return;
        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        if (enabled) key.SetValue(Brand.AutostartValueName, Command);
        else key.DeleteValue(Brand.AutostartValueName, throwOnMissingValue: false);
        key.DeleteValue(Brand.LegacyAutostartValueName, throwOnMissingValue: false);
    }
}
