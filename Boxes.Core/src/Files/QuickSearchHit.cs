namespace Boxes.Core.Files;

/// <summary>一条搜索结果；SourceName 是它所在范围（或书架成员）的显示名。</summary>
public sealed record QuickSearchHit(string Name, string FullPath, bool IsFolder, string SourceName);
