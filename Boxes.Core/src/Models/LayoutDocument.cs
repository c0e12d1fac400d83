/*
 * Root object of the saved layout: the list of boxes plus a coordinate-space number.
 */
namespace Boxes.Core.Models;

public sealed class LayoutDocument
{
    public List<BoxDefinition> Boxes { get; set; } = new();

    public int CoordinateSpace { get; set; }
}
