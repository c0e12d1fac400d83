namespace Boxes.Core.Files;

/// <summary>路径比较与标准化。</summary>
public static class PathUtil
{
    /// <summary>标准化：取完整路径并去掉结尾分隔符（盘符根“C:\”保留，否则成了相对当前目录的“C:”）；不处理大小写、短名和符号链接。比较两个路径请用 <see cref="IsSameOrDescendant"/>。</summary>
    public static string Normalize(string path)
        => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path.TrimEnd()));

    /// <summary>candidate 自身是 parent 或其下级文件（夹）时返回 true。平级同前缀（C:\Desk 与 C:\Desktop）不算。</summary>
    public static bool IsSameOrDescendant(string candidate, string parent)
    {
        var child = Normalize(candidate);
        var root = Normalize(parent);
        if (string.Equals(child, root, StringComparison.OrdinalIgnoreCase)) return true;
        // Adding the separator is what stops "C:\Desktop" from matching root "C:\Desk"; a drive root
        // keeps its own, so it is taken off first.
        root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return child.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            || child.StartsWith(root + Path.AltDirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
}
