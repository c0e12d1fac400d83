/*
 * Flag values describing which file operation a shelf drop performs.
 */
namespace Boxes.Core.Files;

/// <summary>书架拖放产生的文件操作类型。</summary>
[Flags]
public enum BoxDropEffect
{
    None = 0,
    Copy = 1,
    Move = 2,
    Link = 4,
}
