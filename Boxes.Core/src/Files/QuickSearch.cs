/*
 * Filters entries from search scopes by name or path and orders them by match quality, never
 * touching the files. SearchMembers checks only the given shelf members themselves, while Search
 * expands each directory source one level through FolderProvider. Both score every candidate with
 * Rank and drop those scoring -1. They then sort by rank and by displayed name, and cut the list
 * to maxResults.
 */
using Boxes.Core.Models;
using Boxes.Core.Shell;

namespace Boxes.Core.Files;

/// <summary>
/// 桌鱼搜索的纯查询逻辑：把若干个「遍历范围」（桌面 / 书架 / 书架内某个文件夹）内的条目
/// 筛出来，并按匹配度排序。本身只做读取，不改动任何文件；UI 层负责收集范围与展示结果。
/// </summary>
public static class QuickSearch
{
    /// <summary>
    /// 收藏书架搜索：传入的是书架里的根成员（显示名与路径）。这里<b>只搜成员本身、不下钻</b>——要在某个成员文件夹里
    /// 查，得点开它在书架内继续搜（那时它就是搜索范围）。与 <see cref="Search"/>「整体搜索」的语义明确区分。
    /// </summary>
    /// <param name="members">成员（显示名、路径）。</param>
    /// <param name="query">搜索词。</param>
    /// <param name="maxResults">最多返回条数。</param>
    public static IReadOnlyList<QuickSearchHit> SearchMembers(
        IEnumerable<(string Name, string Path)> members,
        string query,
        int maxResults = 200)
    {
        var found = new List<(int Rank, QuickSearchHit Hit)>();
        foreach (var (name, path) in members)
        {
            if (!File.Exists(path) && !Directory.Exists(path)) continue;   // 跳过不存在的条目
            // The trailing separator is trimmed first so a folder path like "C:\Work\" still
            // yields "Work" instead of an empty name. Shortcuts then lose their .lnk extension.
            var shown = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            if (shown.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                shown = Path.GetFileNameWithoutExtension(shown);
            var rank = Rank(shown, path, query);
            // The member's own display name is kept as the hit's source, while matching uses the
            // on-disk name.
            if (rank >= 0) found.Add((rank, new QuickSearchHit(shown, path, Directory.Exists(path), name)));
        }

        // Math.Max keeps at least one result even when maxResults is zero or negative.
        return found
            .OrderBy(h => h.Rank).ThenBy(h => h.Hit.Name, StringComparer.CurrentCultureIgnoreCase)
            .Take(Math.Max(1, maxResults)).Select(h => h.Hit).ToList();
    }

    /// <summary>
    /// 在给定范围内按名称/路径匹配搜索。<paramref name="sources"/> 的每一项给出
    /// (范围显示名, 路径)：路径是文件则只搜它自身，
    /// 是目录则搜其中的直接条目。<paramref name="maxResults"/> 防止范围极大时卡顿。
    /// </summary>
    public static IReadOnlyList<QuickSearchHit> Search(
        IEnumerable<(string SourceName, string Path)> sources,
        string query,
        int maxResults = 200)
    {
        var found = new List<(int Rank, QuickSearchHit Hit)>();

        foreach (var (sourceName, path) in sources)
        {
            // Blank source paths are skipped rather than probed on disk.
            if (string.IsNullOrWhiteSpace(path)) continue;

            if (File.Exists(path))
            {
                var fi = new FileInfo(path);
                var name = fi.Name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)
                    ? Path.GetFileNameWithoutExtension(fi.Name)
                    : fi.Name;
                var rank = Rank(name, fi.FullName, query);
                if (rank >= 0) found.Add((rank, new QuickSearchHit(name, fi.FullName, false, sourceName)));
                continue;
            }

            if (!Directory.Exists(path)) continue;

            IReadOnlyList<DesktopItem> children;
            // A directory that cannot be listed because of IO or permission errors is skipped, so
            // the other sources still get searched.
            try { children = FolderProvider.GetItems(path); }
            catch (IOException) { continue; }
            catch (UnauthorizedAccessException) { continue; }

            foreach (var item in children)
            {
                var rank = Rank(item.Name, item.FullPath, query);
                if (rank >= 0)
                    found.Add((rank, new QuickSearchHit(item.Name, item.FullPath, item.IsFolder, sourceName)));
            }
        }

        // 先显示「开头匹配」，再「包含匹配」，路径匹配垫底；同级按名称排序。只有到 Take 这一步才物化。
        return found
            .OrderBy(h => h.Rank).ThenBy(h => h.Hit.Name, StringComparer.CurrentCultureIgnoreCase)
            .Take(Math.Max(1, maxResults)).Select(h => h.Hit).ToList();
    }

    /// <summary>匹配等级，越小越靠前；返回 -1 表示不匹配。空查询把所有条目都视作「开头匹配」。</summary>
    private static int Rank(string name, string fullPath, string query)
    {
        // Example with query "doc": "Documents" scores 0, "MyDoc.txt" scores 1, and "a.txt" under
        // "C:\docs" scores 2 only through its path. All comparisons ignore case under the current
        // culture.
        if (string.IsNullOrWhiteSpace(query)) return 0;
        if (name.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)) return 0;
        if (name.Contains(query, StringComparison.CurrentCultureIgnoreCase)) return 1;
        if (fullPath.Contains(query, StringComparison.CurrentCultureIgnoreCase)) return 2;
        return -1;
    }
}
