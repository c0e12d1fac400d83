/*
 * Three view modes available for showing a box.
 */
namespace Boxes.Core.Models;

public enum BoxViewMode
{
    Icon,
    Compact,
    List,
}
