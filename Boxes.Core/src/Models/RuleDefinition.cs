/*
 * Data for one organize rule: a semicolon-separated wildcard pattern, which item kinds it applies
 * to, the title of its target box, and a priority.
 */
namespace Boxes.Core.Models;

public sealed class RuleDefinition
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Pattern { get; set; } = "*";
    public bool MatchFiles { get; set; } = true;
    public bool MatchFolders { get; set; }
    public string TargetBoxTitle { get; set; } = "";
    public int Priority { get; set; }
}
