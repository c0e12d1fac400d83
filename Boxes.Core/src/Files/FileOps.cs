/*
 * Copies, moves and renames files and folders on disk. Each destination is chosen through
 * UniquePath, which appends " (n)" on a name clash. IOException and UnauthorizedAccessException
 * are turned into a false result rather than thrown. CopyInto and MoveInto use PathUtil to refuse
 * putting a folder into itself or any folder below it. MoveInto falls back to copy-then-delete for
 * any file IOException, but for folders only when the drives differ. Folder deletion and recursive
 * copying both stay away from reparse points, so links are never followed into their targets.
 */
namespace Boxes.Core.Files;

/// <summary>对文件系统的具体操作，桌面端和资源管理器都用这一份。</summary>
public static class FileOps
{
    /// <summary>
    /// 把文件（夹）复制进目录，同名时自动加“ (2)”。成功返回 true。
    /// </summary>
    public static bool CopyInto(string sourcePath, string targetDir)
    {
        try
        {
            var full = Path.GetFullPath(sourcePath);
            // A missing source returns false instead of throwing.
            if (!File.Exists(full) && !Directory.Exists(full)) return false;

            var destDir = PathUtil.Normalize(targetDir);
            // 复制进自身或自己的子目录会无休止地把自己再拷进去
            if (Directory.Exists(full) && PathUtil.IsSameOrDescendant(destDir, full)) return false;
            Directory.CreateDirectory(destDir);
            var name = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // A clash yields "name (2)", so a copy never overwrites an existing item.
            var target = UniquePath(destDir, name);

            if (Directory.Exists(full)) CopyDirectory(full, target);
            else File.Copy(full, target);
            return true;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// 把文件（夹）移进目录，同名时自动加“ (2)”。跨盘时先复制再删除。成功返回 true。
    /// </summary>
    public static bool MoveInto(string sourcePath, string targetDir)
        => MoveInto(sourcePath, targetDir, out _);

    /// <summary>
    /// 同 <see cref="MoveInto(string, string)"/>，但把新位置交出来，调用方据此修正自己的记录。
    /// </summary>
    public static bool MoveInto(string sourcePath, string targetDir, out string? movedTo)
    {
        // movedTo stays null on every false return.
        movedTo = null;
        try
        {
            var full = Path.GetFullPath(sourcePath);
            if (!File.Exists(full) && !Directory.Exists(full)) return false;

            // 目标目录先标准化再与源路径比较，避免把目录移进自己的子目录
            var destDir = PathUtil.Normalize(targetDir);
            // 移进自身或自己的子目录：放进去再删掉原件，等于把自己弄丢了
            if (Directory.Exists(full) && PathUtil.IsSameOrDescendant(destDir, full)) return false;

            Directory.CreateDirectory(destDir);
            // Moving an item into the folder it already lives in returns false. Otherwise
            // UniquePath would rename it to "name (2)" in place.
            if (string.Equals(Path.GetDirectoryName(PathUtil.Normalize(full)), destDir,
                StringComparison.OrdinalIgnoreCase))
                return false;
            var name = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var target = UniquePath(destDir, name);

            if (Directory.Exists(full))
            {
                // A same-drive IOException, such as a locked file inside, does not match the
                // filter. It reaches the outer catch and returns false with the folder untouched.
                try { Directory.Move(full, target); }
                catch (IOException) when (OnOtherDrive(full, target))
                {
                    // 跨盘不能直接挪目录；同盘失败（里面有文件被占用）时退回复制再删会删到一半，所以不退
                    CopyDirectory(full, target);
                    DeleteDirectoryGuarded(full);
                }
            }
            else
            {
                // Any IOException from File.Move, including a cross-volume move, falls back to
                // copy-then-delete.
                try { File.Move(full, target); }
                catch (IOException)
                {
                    // target comes from UniquePath and does not exist, so File.Copy without
                    // overwrite succeeds unless something else creates it first.
                    File.Copy(full, target);
                    // Only runs after File.Copy succeeded, so the original is never deleted before
                    // a copy exists; if the original can't be deleted, the copy goes again.
                    try { File.Delete(full); }
                    catch { File.Delete(target); throw; }
                }
            }
            // Only set after the move or copy-and-delete has completed.
            movedTo = target;
            return true;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// 原位改名。新名字里不得带路径分隔符；与已有项同名时自动加“ (2)”。成功返回 true。
    /// </summary>
    public static bool Rename(string sourcePath, string newName)
        => Rename(sourcePath, newName, out _);

    /// <summary>
    /// 同 <see cref="Rename(string, string)"/>，但把改名后的路径交出来，
    /// 调用方要把它写回自己的记录，否则旧路径还在，再一打开就找不到文件。
    /// </summary>
    public static bool Rename(string sourcePath, string newName, out string? renamedPath)
    {
        renamedPath = null;
        try
        {
            // 非法名字直接拒绝
            if (string.IsNullOrWhiteSpace(newName)) return false;
            // Names that are dot-only or end in a dot or space are rejected before any file system
            // call.
            if (newName is "." or ".." || newName.EndsWith('.') || newName.EndsWith(' ')) return false;
            // Any separator character is among the invalid file-name characters, so this also
            // keeps the rename inside the same folder.
            if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;

            var full = Path.GetFullPath(sourcePath);
            if (!File.Exists(full) && !Directory.Exists(full)) return false;

            var folder = Path.GetDirectoryName(full)!;
            // An identical name, case included, counts as failure because nothing would change.
            if (string.Equals(Path.GetFileName(full), newName, StringComparison.Ordinal)) return false;
            // A case-only rename keeps the name as asked: the source still exists, and on a
            // case-insensitive file system UniquePath would take it for a clash and give "A (2).txt".
            var target = string.Equals(Path.GetFileName(full), newName, StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(folder, newName) : UniquePath(folder, newName);
            // Directory.Move and File.Move throw IOException if target exists, which is then
            // reported as false.
            if (Directory.Exists(full)) Directory.Move(full, target);
            else File.Move(full, target);
            renamedPath = target;
            return true;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// 删除目录，但目录本身是重解析点（目录链接/联接）时拒绝删除。
    /// </summary>
    /// <returns>true 已删；false 目录是重解析点，未删。</returns>
    public static bool DeleteDirectoryGuarded(string path)
    {
        // A reparse point, or a path whose attributes cannot be read, is never passed to the
        // recursive delete.
        if (IsReparsePoint(path)) return false;
        // Errors from the delete itself are not caught here; callers handle them.
        Directory.Delete(path, true);
        return true;
    }

    /// <summary>目标目录里已有同名文件（夹）时，返回“名字 (2)”这样不冲突的路径。</summary>
    public static string UniquePath(string dir, string name)
    {
        var candidate = Path.Combine(dir, name);
        // Both files and folders count as clashes.
        if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;

        // For "archive.tar.gz" the base is "archive.tar" and the extension ".gz", giving
        // "archive.tar (2).gz".
        var baseName = Path.GetFileNameWithoutExtension(name);
        var ext = Path.GetExtension(name);
        // The counter has no upper bound. For example, with "a.txt" and "a (2).txt" present, the
        // result is "a (3).txt".
        for (int i = 2; ; i++)
        {
            candidate = Path.Combine(dir, $"{baseName} ({i}){ext}");
            if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;
        }
    }

    /// <summary>
    /// 两个路径是否在不同的盘上。Unix 上所有挂载点共用根“/”，看不出来，按跨盘处理；那里打开的文件也不妨碍改名。
    /// </summary>
    static bool OnOtherDrive(string sourcePath, string targetPath)
        => !OperatingSystem.IsWindows()
           || !string.Equals(Path.GetPathRoot(sourcePath), Path.GetPathRoot(targetPath), StringComparison.OrdinalIgnoreCase);

    /// <summary>整目录复制（<see cref="Directory.Move"/> 跨盘不支持）。不跟过重解析点，免得把链接目标的内容也拷走。</summary>
    static void CopyDirectory(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);
        var options = new EnumerationOptions { AttributesToSkip = FileAttributes.ReparsePoint };
        foreach (var file in Directory.EnumerateFiles(sourceDir, "*", options))
            File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), overwrite: false);
        foreach (var sub in Directory.EnumerateDirectories(sourceDir, "*", options))
            CopyDirectory(sub, Path.Combine(targetDir, Path.GetFileName(sub)));
    }

    /// <summary>判断路径是否为目录联接 / 符号链接，防止删 junction 时把目标目录也删掉。</summary>
    public static bool IsReparsePoint(string path)
    {
        // A reparse point has FileAttributes.ReparsePoint set on the link itself, not on its
        // target.
        try { return File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint); }
        // 看不见属性就按“是”来处理，宁可不删。
        catch (IOException) { return true; }
        catch (UnauthorizedAccessException) { return true; }
    }
}
