/*
 * Finds the desktop folders and lists what is visible in them. DesktopDirectories returns the user
 * and common desktop paths that exist, normalized and with case-insensitive duplicates removed.
 * GetDesktopItems walks those folders through GetItems and drops repeated paths, so an item
 * reachable from both is listed once. Organizer also uses DesktopDirectories to keep a desktop
 * folder from being a box target.
 */
using Boxes.Core.Files;
using System.IO;
using System.Linq;

namespace Boxes.Core.Shell;

/// <summary>Desktop source: the current user's Desktop folder and the common Desktop folder.</summary>
public static class FolderProvider
{
    public static string DesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    public static string CommonDesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

    public static IReadOnlyList<string> DesktopDirectories
    {
        get
        {
            var list = new List<string>();
            foreach (var p in new[] { DesktopPath, CommonDesktopPath })
            {
                // Blank or missing folders are skipped, so the list holds zero, one or two
                // entries.
                if (string.IsNullOrWhiteSpace(p) || !Directory.Exists(p)) continue;
                var n = PathUtil.Normalize(p);
                if (!list.Contains(n, StringComparer.OrdinalIgnoreCase))
                    list.Add(n);
            }
            return list;
        }
    }

    public static IReadOnlyList<DesktopItem> GetDesktopItems()
    {
        var items = new List<DesktopItem>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var dir in DesktopDirectories)
        {
            foreach (var item in GetItems(dir))
            {
                // Deduplicates by normalized path, so the copy from the first folder listed is
                // kept.
                if (seen.Add(PathUtil.Normalize(item.FullPath)))
                    items.Add(item);
            }
        }
        return items;
    }

    public static IReadOnlyList<DesktopItem> GetItems(string folder)
    {
        var info = new DirectoryInfo(folder);
        var items = new List<DesktopItem>();
        foreach (var fsi in info.EnumerateFileSystemInfos())
        {
            if (fsi.Name.StartsWith("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
            // Hidden and system entries are not listed.
            if (fsi.Attributes.HasFlag(FileAttributes.Hidden) || fsi.Attributes.HasFlag(FileAttributes.System)) continue;
            // Only .lnk names lose their extension, so "Notes.lnk" shows as "Notes" while .url and
            // other names keep theirs.
            var display = fsi.Name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(fsi.Name)
                : fsi.Name;
            items.Add(new DesktopItem(display, fsi.FullName, fsi is DirectoryInfo, fsi.LastWriteTime, true));
        }
        return items;
    }
}
