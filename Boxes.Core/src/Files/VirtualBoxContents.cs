/*
 * Keeps a virtual shelf's contents as a list of normalized member paths on the BoxDefinition
 * rather than as copies. Add and Remove edit that list, Relocate rewrites entries under a moved
 * root, and GetItems turns it back into DesktopItem entries.
 */
using Boxes.Core.Models;
using Boxes.Core.Shell;

namespace Boxes.Core.Files;

/// <summary>
/// 虚拟书架的内容只保存路径，不替文件建立副本。它因此可以收纳文件、文件夹以及文件夹里的任意深层文件。
/// </summary>
public static class VirtualBoxContents
{
    public static bool Add(BoxDefinition box, string path)
    {
        // Only virtual boxes accept members, and only paths that currently exist.
        if (!box.IsVirtual || (!File.Exists(path) && !Directory.Exists(path))) return false;
        var normalized = PathUtil.Normalize(path);
        box.MemberPaths ??= [];
        // Stored entries are normalized again before comparing, so a path added in another case or
        // form is refused as a duplicate.
        if (box.MemberPaths.Any(p => string.Equals(PathUtil.Normalize(p), normalized, StringComparison.OrdinalIgnoreCase)))
            return false;
        box.MemberPaths.Add(normalized);
        return true;
    }

    public static int Remove(BoxDefinition box, IEnumerable<string> paths)
    {
        if (!box.IsVirtual || box.MemberPaths is null) return 0;
        var targets = paths.Select(PathUtil.Normalize).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Returns how many stored entries were removed. Both sides are normalized and compared
        // case-insensitively.
        return box.MemberPaths.RemoveAll(p => targets.Contains(PathUtil.Normalize(p)));
    }

    public static void Relocate(BoxDefinition box, string original, string destination)
    {
        if (!box.IsVirtual || box.MemberPaths is null) return;
        var root = PathUtil.Normalize(original);
        // Entries equal to or under the original root become the normalized destination plus the
        // part after the root's length. Distinct then folds any entries that now collide.
        box.MemberPaths = box.MemberPaths
            .Select(path => PathUtil.IsSameOrDescendant(path, root)
                ? PathUtil.Normalize(destination) + PathUtil.Normalize(path)[root.Length..]
                : path)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static IReadOnlyList<DesktopItem> GetItems(BoxDefinition box)
    {
        var items = new List<DesktopItem>();
        foreach (var path in box.MemberPaths ?? [])
        {
            var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            if (name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                name = Path.GetFileNameWithoutExtension(name);
            try
            {
                var info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path)
                    : File.Exists(path) ? new FileInfo(path) : null;
                items.Add(new DesktopItem(name, path, info is DirectoryInfo,
                    info?.LastWriteTime ?? DateTime.MinValue, info is not null));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Missing or unreadable paths still produce an entry, as a non-folder dated
                // DateTime.MinValue.
                items.Add(new DesktopItem(name, path, false, DateTime.MinValue, false));
            }
        }
        return items;
    }
}
