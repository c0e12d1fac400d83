/*
 * Sorting choices: by name, by type, or by modified time.
 */
namespace Boxes.Core.Models;

/// <summary>书架内条目的首选排序方式。</summary>
public enum SortMode
{
    Name,
    Type,
    Modified,
}
