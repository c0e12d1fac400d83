/*
 * Moves desktop items, in one pass, into the box named by the best-matching rule for each item.
 * The first overload lists one folder through FolderProvider and passes the items to the second,
 * which does all the work. Folder boxes receive items through FileOps.MoveInto, while virtual
 * boxes only record the path through VirtualBoxContents.Add. The result counts successes and
 * failed moves.
 */
using Boxes.Core.Files;
using Boxes.Core.Models;
using Boxes.Core.Shell;

namespace Boxes.Core.Rules;

/// <summary>One-time organize: match each desktop item against rules and move it into the target box's folder.</summary>
public static class Organizer
{
    private static readonly RuleEngine Engine = new();

    public static OrganizeResult OrganizeOnce(string desktopDir, IReadOnlyList<BoxDefinition> boxes,
        IReadOnlyList<RuleDefinition> rules, Func<string, BoxDefinition?>? ensureBox = null)
    {
        var items = FolderProvider.GetItems(desktopDir);
        return OrganizeOnce(items, boxes, rules, ensureBox);
    }

    public static OrganizeResult OrganizeOnce(IReadOnlyList<DesktopItem> items, IReadOnlyList<BoxDefinition> boxes,
        IReadOnlyList<RuleDefinition> rules, Func<string, BoxDefinition?>? ensureBox = null)
    {
        // A box whose folder is itself a desktop directory is never a target, so items are never
        // moved back onto a desktop.
        var desktopDirs = new HashSet<string>(FolderProvider.DesktopDirectories.Select(PathUtil.Normalize),
            StringComparer.OrdinalIgnoreCase);
        // Items that are box folders are skipped below, so one box's folder is never moved into
        // another box.
        var boxFolders = new HashSet<string>(
            boxes.Where(b => !b.IsVirtual && !string.IsNullOrWhiteSpace(b.FolderPath)).Select(b => PathUtil.Normalize(b.FolderPath)),
            StringComparer.OrdinalIgnoreCase);
        var moved = 0;
        var failed = 0;
        foreach (var item in items)
        {
            if (item.Name.StartsWith("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
            if (boxFolders.Contains(PathUtil.Normalize(item.FullPath))) continue; // 盒子文件夹本身
            var rule = Engine.Match(rules, Path.GetFileName(item.FullPath), item.IsFolder);
            if (rule is null || string.IsNullOrWhiteSpace(rule.TargetBoxTitle)) continue;
            // Titles match case-insensitively, and the first virtual box or usable folder box
            // wins.
            var box = boxes.FirstOrDefault(b =>
                string.Equals(b.Title, rule.TargetBoxTitle, StringComparison.OrdinalIgnoreCase)
                && (b.IsVirtual || (!string.IsNullOrWhiteSpace(b.FolderPath)
                    && !desktopDirs.Contains(PathUtil.Normalize(b.FolderPath)))));
            // ensureBox can supply a box for a title with no match; its result is checked again
            // below, because it may have a blank or desktop folder.
            if (box is null && ensureBox is not null) box = ensureBox(rule.TargetBoxTitle);
            if (box is null) continue;
            if (!box.IsVirtual)
            {
                if (string.IsNullOrWhiteSpace(box.FolderPath) || desktopDirs.Contains(PathUtil.Normalize(box.FolderPath)))
                    continue;
                // Recording this folder means that, if it shows up later among the items, it is
                // skipped rather than moved.
                boxFolders.Add(PathUtil.Normalize(box.FolderPath));
            }
            if (box.IsVirtual)
            {
                // Counts as moved only when Add returns true; a virtual add never counts as
                // failed.
                if (VirtualBoxContents.Add(box, item.FullPath))
                    moved++;
                continue;
            }
            if (FileOps.MoveInto(item.FullPath, box.FolderPath)) moved++;
            else failed++;
        }
        return new OrganizeResult(moved, failed);
    }
}
