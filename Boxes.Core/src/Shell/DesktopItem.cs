namespace Boxes.Core.Shell;

/// <summary>桌面或盒子里的一个条目。Exists 为 false 表示路径已不在磁盘上（虚拟箱仍保留引用）。</summary>
public sealed record DesktopItem(string Name, string FullPath, bool IsFolder, DateTime LastWriteTime, bool Exists);
