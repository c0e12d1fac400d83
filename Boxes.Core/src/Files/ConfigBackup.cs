/*
 * Exports the layout, settings and rules JSON files from AppDataStore.RootDir into a zip, and
 * restores them from one. Export replaces any existing zip, and deletes it again when none of the
 * files existed. Import extracts only those three entry names into a per-call temp folder and
 * parses each one as JSON. It then saves the current local copies and overwrites them. If that
 * overwrite fails, it puts the saved copies back before rethrowing, and the temp folder is removed
 * in every case.
 */
using System.IO.Compression;
using System.Text.Json;
using Boxes.Core.Storage;

namespace Boxes.Core.Files;

/// <summary>配置备份：把编排、设置、归箱规则打进一个 zip。</summary>
public static class ConfigBackup
{
    /// <summary>会被备份的配置文件。</summary>
    static readonly string[] IncludedFiles = ["layout.json", "settings.json", "rules.json"];

    /// <summary>把现有配置打进 <paramref name="zipPath"/>，返回带上了多少个文件。</summary>
    public static int Export(string zipPath)
    {
        // GetDirectoryName returns null for a root path, hence the empty check before creating the
        // zip's folder.
        var dir = Path.GetDirectoryName(Path.GetFullPath(zipPath));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // ZipArchiveMode.Create opens the file as a new file, so an existing zip has to go first.
        if (File.Exists(zipPath)) File.Delete(zipPath);

        int included = 0;
        using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            foreach (var name in IncludedFiles)
            {
                var source = Path.Combine(AppDataStore.RootDir, name);
                if (!File.Exists(source)) continue;
                archive.CreateEntryFromFile(source, name, CompressionLevel.Optimal);
                included++;
            }
        }

        // The empty archive is deleted before throwing, so a failed export leaves no zip behind.
        if (included == 0)
        {
            File.Delete(zipPath);
            throw new InvalidOperationException("没有可导出的配置文件");
        }
        return included;
    }

    /// <summary>从 <paramref name="zipPath"/> 还原配置。先解到临时目录、逐个确认是这三份文件里的 JSON，全部通过才一次性换掉本机那份，所以坏包不会弄丢旧配置。</summary>
    /// <returns>还原了多少个文件。</returns>
    /// <exception cref="InvalidOperationException">包里没有任何认识的配置文件。</exception>
    public static int Import(string zipPath)
    {
        if (!File.Exists(zipPath))
            throw new FileNotFoundException("找不到备份文件", zipPath);

        // A fresh Guid per call keeps two imports from sharing one staging folder.
        var staging = Path.Combine(Path.GetTempPath(), $"zhuoyu-restore-{Guid.NewGuid():N}");
        Directory.CreateDirectory(staging);
        try
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                // 只读本程序认识的那几份：包里混进来的别的文件（乃至路径穿越）一律不管
                foreach (var name in IncludedFiles)
                {
                    var entry = archive.GetEntry(name);
                    if (entry is null) continue;
                    var target = Path.Combine(staging, name);
                    // The entry name is always one of the fixed names, so the extracted file lands
                    // directly inside staging.
                    entry.ExtractToFile(target, overwrite: true);
                    // 能解析为合法 JSON，才允许换掉本机的配置
                    using (var stream = File.OpenRead(target)) JsonDocument.Parse(stream).Dispose();
                }
            }

            // Names absent from the zip are left alone locally. For example, a zip holding only
            // settings.json restores that one file and returns 1.
            var restored = IncludedFiles.Where(name => File.Exists(Path.Combine(staging, name))).ToArray();
            if (restored.Length == 0)
                throw new InvalidOperationException("备份里没有本程序认识的配置文件");

            var root = AppDataStore.RootDir;
            Directory.CreateDirectory(root);

            // 换旧配置前先留一份，换到一半失败还能退回去
            var previous = Path.Combine(staging, "previous");
            Directory.CreateDirectory(previous);
            foreach (var name in restored)
            {
                var current = Path.Combine(root, name);
                // Only files that are about to be replaced are saved into previous.
                if (File.Exists(current)) File.Copy(current, Path.Combine(previous, name));
            }

            try
            {
                foreach (var name in restored)
                    File.Copy(Path.Combine(staging, name), Path.Combine(root, name), overwrite: true);
            }
            catch
            {
                // Rolls back every restored name, including ones whose copy may not have happened
                // yet. Those are simply overwritten with their saved copy again.
                foreach (var name in restored)
                {
                    var current = Path.Combine(root, name);
                    var old = Path.Combine(previous, name);
                    if (File.Exists(old)) File.Copy(old, current, overwrite: true);
                    else if (File.Exists(current)) File.Delete(current);   // 本机原本就没这一份
                }
                // Rethrows after the rollback so the caller sees the original copy error.
                throw;
            }
            return restored.Length;
        }
        finally
        {
            // Failure to delete the temp folder is swallowed so it cannot hide the result or the
            // real exception.
            try { Directory.Delete(staging, recursive: true); } catch { /* 残留由系统临时目录收 */ }
        }
    }
}
