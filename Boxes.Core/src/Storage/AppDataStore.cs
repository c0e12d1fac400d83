/*
 * Builds every path under the per-user data folder and provides the small read and write helpers
 * the stores use. Load turns a missing or malformed file into null so callers fall back to
 * defaults, while Save and WriteShellMenuResult let IO errors propagate. AppendLog never throws,
 * so it can be called from catch blocks, including the one in MigrateLegacyDataFolder.
 */
using System.Text.Json;

namespace Boxes.Core.Storage;

/// <summary>数据目录（%LOCALAPPDATA%\ZhuoYu）里的文件：编排、设置、规则、日志，均为 JSON 或纯文本。</summary>
public static class AppDataStore
{
    /// <summary>
    /// One shared options instance serves both reading and writing; indented output keeps the files
    /// readable.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>数据目录。每次调用都重新取，不缓存。</summary>
    public static string RootDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Brand.DataFolderName);

    public static string LayoutPath => Path.Combine(RootDir, "layout.json");
    public static string SettingsPath => Path.Combine(RootDir, "settings.json");
    public static string RulesPath => Path.Combine(RootDir, "rules.json");
    static string LogPath => Path.Combine(RootDir, "app.log");
    static string ShellMenuResultPath => Path.Combine(RootDir, "shell-menu-result.txt");

    /// <summary>读出 JSON；文件不存在或读不懂时返回 null，由调用方换成默认值。</summary>
    public static T? Load<T>(string path) where T : class
    {
        try
        {
            // A missing file returns null without an exception. Exceptions other than the three
            // caught types still propagate.
            if (!File.Exists(path)) return null;
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>写成 JSON，目录不存在时先建好。</summary>
    public static void Save<T>(string path, T value)
    {
        // GetFullPath comes first so that a bare relative file name still yields a directory to
        // create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(value, JsonOptions));
    }

    /// <summary>往日志追加一行带时间的记录。常在 catch 里调用，所以写不进去也绝不抛出。</summary>
    public static void AppendLog(string message)
    {
        try
        {
            Directory.CreateDirectory(RootDir);
            File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
        }
        catch { /* 日志失败不影响调用方 */ }
    }

    /// <summary>--show-shell-menu 进程的结果（"ok" / "fallback"），由启动它的进程读取。</summary>
    public static void WriteShellMenuResult(string result)
    {
        Directory.CreateDirectory(RootDir);
        File.WriteAllText(ShellMenuResultPath, result);
    }

    /// <summary>只有旧版数据目录（<see cref="Brand.LegacyDataFolderName"/>）而没有新目录时，把它整体搬过来。启动时调用一次。</summary>
    public static void MigrateLegacyDataFolder()
    {
        var legacy = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Brand.LegacyDataFolderName);
        // Does nothing when there is no old folder or the new one already exists, so existing data
        // is never replaced and repeated calls have no effect.
        if (!Directory.Exists(legacy) || Directory.Exists(RootDir)) return;
        try { Directory.Move(legacy, RootDir); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppendLog($"旧数据目录迁移失败: {ex.Message}");
        }
    }
}
