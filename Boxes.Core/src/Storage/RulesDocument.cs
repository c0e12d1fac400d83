/*
 * Saved rule list plus the flag RulesStore checks to decide whether to trust it.
 */
using Boxes.Core.Models;

namespace Boxes.Core.Storage;

public sealed class RulesDocument
{
    public bool Initialized { get; set; }
    public List<RuleDefinition> Rules { get; set; } = new();
}
