/*
 * Edges a box can refer to, with None meaning no edge.
 */
namespace Boxes.Core.Models;

public enum BoxEdge
{
    None,
    Left,
    Right,
    Top,
    Bottom
}
