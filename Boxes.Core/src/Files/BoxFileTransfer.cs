/*
 * Puts a batch of dropped files and folders into a box, and what happens depends on the target
 * box. A virtual box only records each path through VirtualBoxContents. A real box copies or moves
 * the item into currentFolder through FileOps. Each successful move adds an old-to-new path pair
 * to moved. A move from a different source box also removes the path from that source box's
 * records.
 */
using Boxes.Core.Models;

namespace Boxes.Core.Files;

/// <summary>文件在“实箱 ↔ 实箱 / 虚拟箱”之间流转的公共规则，资源管理器和桌面窗口共用。</summary>
public static class BoxFileTransfer
{
    /// <summary>
    /// 把一批文件/文件夹放进盒子。虚拟箱只登记路径（复制/移动都一样）；
    /// 实箱执行真正的复制/移动（与 <see cref="FileOps"/> 的行为一致）。
    /// </summary>
    public static IReadOnlyList<string> Receive(BoxDefinition target, bool atRoot, string currentFolder,
        IEnumerable<string> paths, bool copy, BoxDefinition? source = null)
        => Receive(target, atRoot, currentFolder, paths, copy, source, out _);

    /// <param name="moved">本次移动造成的『原位置 → 新位置』。调用方拿它修正别处指向原位置的记录。</param>
    public static IReadOnlyList<string> Receive(BoxDefinition target, bool atRoot, string currentFolder,
        IEnumerable<string> paths, bool copy, BoxDefinition? source, out IReadOnlyList<(string OldPath, string NewPath)> moved)
    {
        var done = new List<string>();
        var rewrites = new List<(string, string)>();
        moved = rewrites;
        // When the drop policy refuses, nothing happens and moved is still the empty list set just
        // above.
        if (!BoxDropPolicy.CanReceive(target.IsVirtual, atRoot)) return done;
        // Paths that differ only in letter case count as one item and are handled once.
        foreach (var path in paths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!File.Exists(path) && !Directory.Exists(path)) continue;
            if (target.IsVirtual)
                VirtualBoxContents.Add(target, path);
            else if (copy)
            {
                if (!FileOps.CopyInto(path, currentFolder)) continue;
            }
            else
            {
                // A refused move, such as one into the folder the item already sits in, skips the
                // item entirely. It is not listed in the result and not removed from the source
                // box.
                if (!FileOps.MoveInto(path, currentFolder, out var newPath)) continue;
                // 移动才会改写原位置，必须让指向原位置的记录跟着走。复制保持原封不动。
                if (newPath is not null) rewrites.Add((path, newPath));
            }
            // done collects the source paths as passed in, not the new locations.
            done.Add(path);
            // 移动才会把项目从原来的箱子里带走：复制、以及同一个箱子内的移动都不清原始归属。
            if (!copy && source is not null && !ReferenceEquals(source, target))
                VirtualBoxContents.Remove(source, new[] { path });
        }
        return done;
    }
}
