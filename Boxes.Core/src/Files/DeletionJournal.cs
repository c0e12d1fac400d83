/*
 * Records for staged deletions and for restored items, plus the journal whose Items list is the
 * stored undo record.
 */
namespace Boxes.Core.Files;

/// <summary>落地站里的一项：原路径、暂存路径、是否文件夹。</summary>
public sealed record PendingDeletion(string OriginalPath, string StagedPath, bool IsFolder);

/// <summary>撤销删除后放回的一项：原路径与实际放回的路径（原名被占用时带“ (n)”）。</summary>
public sealed record RestoredDeletion(string OriginalPath, string NewPath);

/// <summary>仍可撤销的删除登记，以 JSON 存在数据目录里。</summary>
public sealed class DeletionJournal
{
    public List<PendingDeletion> Items { get; set; } = [];
}
