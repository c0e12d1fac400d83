/*
 * Implements undoable deletion. Stage moves each path into a new batch folder under StagingRoot
 * and records it in a JSON journal. UndoAllWithPaths moves journal items back beside their
 * original location. TakeStagedPaths hands over what is still staged for final removal. The
 * journal is the shared state: every method reloads it from disk and writes it back after changing
 * it. Entries whose staged copy has vanished are dropped, while entries that cannot be put back
 * yet stay listed.
 */
using Boxes.Core.Storage;

namespace Boxes.Core.Files;

/// <summary>被删掉的东西先落在这里，撤销时再把它放回原处。</summary>
public static class DeletionStager
{
    /// <summary>落地目录。</summary>
    public static string StagingRoot => Path.Combine(AppDataStore.RootDir, "staging");

    static string JournalPath => Path.Combine(AppDataStore.RootDir, "pending-deletions.json");

    /// <summary>把被删掉的文件（夹）暂存起来，返回登记好的暂存项；放不进去的不在返回值里。</summary>
    public static IReadOnlyList<PendingDeletion> Stage(IReadOnlyList<string> paths)
    {
        // An empty input returns at once, without reading the journal or creating a batch folder.
        if (paths.Count == 0) return [];

        // One batch folder per Stage call, created only once an item is actually going to be
        // staged.
        var dir = Path.Combine(StagingRoot, Guid.NewGuid().ToString("N"));
        var journal = LoadJournal();
        var stagedItems = new List<PendingDeletion>();
        foreach (var path in paths)
        {
            try
            {
                var full = Path.GetFullPath(path);
                bool isFolder = Directory.Exists(full);
                if (!isFolder && !File.Exists(full)) continue;
                // 被删的文件夹本身包含落地目录时跳过，否则会把落地目录搬进它自己
                if (isFolder && PathUtil.IsSameOrDescendant(dir, full)) continue;

                Directory.CreateDirectory(dir);
                var fileName = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                // Two items with the same name in one batch get "name (2)", and so on, inside the
                // batch folder.
                var target = FileOps.UniquePath(dir, fileName);
                var pending = new PendingDeletion(full, target, isFolder);
                journal.Items.Add(pending);
                // The entry is saved before the move. If the move then throws, the saved entry
                // remains but is not returned; UndoAllWithPaths and TakeStagedPaths drop it later
                // because its staged path does not exist.
                SaveJournal(journal);

                try
                {
                    if (isFolder) Directory.Move(full, target);
                    else File.Move(full, target);
                }
                catch (IOException)
                {
                    // Fallback for an IOException from Move, such as staging on another volume. It
                    // copies first, then deletes the original.
                    if (isFolder) CopyDirectory(full, target);
                    else File.Copy(full, target);
                    // TryDelete ignores IOException, so the original can remain alongside its
                    // staged copy.
                    TryDelete(full, isFolder);
                }
                stagedItems.Add(pending);
            }
            catch (IOException) { /* 暂存失败就跳过，不影响其它项 */ }
            catch (UnauthorizedAccessException) { }
        }
        return stagedItems;
    }

    static DeletionJournal LoadJournal()
        => AppDataStore.Load<DeletionJournal>(JournalPath) ?? new DeletionJournal();

    static void SaveJournal(DeletionJournal journal)
        => AppDataStore.Save(JournalPath, journal);

    /// <summary>登记中仍可撤销的项目数，窗口据此显示“撤销上次删除”。</summary>
    public static int PendingCount => LoadJournal().Items.Count;

    /// <summary>把还在落地站的项目全放回原处，返回恢复了多少个。原位置已被占用的加上“ (n)”。</summary>
    public static int UndoAll() => UndoAllWithPaths().Count;

    /// <summary>与 <see cref="UndoAll"/> 相同，但返回每个被恢复项的原路径与新路径。</summary>
    public static IReadOnlyList<RestoredDeletion> UndoAllWithPaths()
    {
        var journal = LoadJournal();
        // With nothing pending, the journal is not rewritten and no cleanup runs.
        if (journal.Items.Count == 0) return [];

        var restored = new List<RestoredDeletion>();
        var remaining = new List<PendingDeletion>();
        foreach (var item in journal.Items)
        {
            try
            {
                // 落地站里的东西丢了（被手动清掉之类）只能作废这条记录。
                if (!File.Exists(item.StagedPath) && !Directory.Exists(item.StagedPath))
                    continue;

                // 已经没有去处就放在落地站原地等用户自己取出来，也不作为“无法恢复”报出去：
                // 它还在磁盘上，列出来反而会让人以为文件真没了。
                var parent = Path.GetDirectoryName(item.OriginalPath);
                // If the original parent folder is gone, the item is kept in the journal and stays
                // in staging.
                if (string.IsNullOrEmpty(parent) || !Directory.Exists(parent))
                {
                    remaining.Add(item);
                    continue;
                }

                // An occupied original path is restored as "name (2)" and so on. RestoredDeletion
                // records the path actually used.
                var target = FileOps.UniquePath(parent, Path.GetFileName(item.OriginalPath));
                if (item.IsFolder) Directory.Move(item.StagedPath, target);
                else File.Move(item.StagedPath, target);
                restored.Add(new RestoredDeletion(item.OriginalPath, target));
            }
            catch (IOException)
            {
                remaining.Add(item);     // 这一件暂时放不回原处，留在落地站
            }
            catch (UnauthorizedAccessException)
            {
                remaining.Add(item);
            }
        }
        // The journal is replaced by only the items still waiting. Restored items and items whose
        // staged copy vanished both disappear from it.
        SaveJournal(new DeletionJournal { Items = remaining });
        // Restored items leave their batch folders empty, so those folders are cleared here.
        CleanupEmptyStagingDirs();
        return restored;
    }

    /// <summary>交出落地站里仍然存在的项目路径（用于删除进回收站），并从登记里去掉已经不在的项。</summary>
    public static IReadOnlyList<string> TakeStagedPaths()
    {
        var journal = LoadJournal();
        // paths and remaining use the same existence test. The journal therefore keeps exactly the
        // items whose paths are handed out, until they vanish from staging.
        var paths = journal.Items.Where(i => File.Exists(i.StagedPath) || Directory.Exists(i.StagedPath))
            .Select(i => i.StagedPath).ToList();

        var remaining = journal.Items.Where(i => File.Exists(i.StagedPath) || Directory.Exists(i.StagedPath)).ToList();
        SaveJournal(new DeletionJournal { Items = remaining });

        return paths;
    }

    /// <summary>删掉落地站里已经空了的批次目录。</summary>
    public static void CleanupEmptyStagingDirs()
    {
        try
        {
            if (!Directory.Exists(StagingRoot)) return;
            foreach (var dir in Directory.GetDirectories(StagingRoot))
            {
                try
                {
                    // Only batch folders with no entries are removed; non-recursive
                    // Directory.Delete would throw on anything else.
                    if (Directory.GetFileSystemEntries(dir).Length == 0)
                        Directory.Delete(dir);
                }
                catch (IOException) { }
            }
        }
        catch (IOException) { }
    }

    static void CopyDirectory(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);
        // Reparse points are skipped, so linked folders and their targets are not copied.
        var options = new EnumerationOptions { AttributesToSkip = FileAttributes.ReparsePoint };
        foreach (var file in Directory.EnumerateFiles(sourceDir, "*", options))
            File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
        foreach (var sub in Directory.EnumerateDirectories(sourceDir, "*", options))
            CopyDirectory(sub, Path.Combine(targetDir, Path.GetFileName(sub)));
    }

    static void TryDelete(string path, bool isFolder)
    {
        try
        {
            // DeleteDirectoryGuarded leaves a reparse-point folder in place instead of deleting
            // through it.
            if (isFolder) FileOps.DeleteDirectoryGuarded(path);
            else File.Delete(path);
        }
        catch (IOException) { }
    }
}
