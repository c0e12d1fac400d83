using System.Text.RegularExpressions;
using Boxes.Core.Models;

namespace Boxes.Core.Rules;

/// <summary>Pure matching logic: the matching rule with the highest priority wins; on ties the earliest one. No side effects.</summary>
public sealed class RuleEngine
{
    /// <summary>
    /// Compiled regexes are cached per pattern text; this makes instances unsafe to share across
    /// threads.
    /// </summary>
    private readonly Dictionary<string, Regex> _regexCache
        = new(StringComparer.Ordinal);

    public RuleDefinition? Match(IReadOnlyList<RuleDefinition> rules, string name, bool isFolder)
    {
        RuleDefinition? best = null;
        foreach (var rule in rules)
        {
            if (isFolder && !rule.MatchFolders) continue;
            if (!isFolder && !rule.MatchFiles) continue;
            if (!GetRegex(rule.Pattern).IsMatch(name)) continue;
            // The strict > keeps the earlier rule on equal priority, e.g. two rules at 50 resolve
            // to the first listed.
            if (best is null || rule.Priority > best.Priority) best = rule; // first max wins by priority
        }
        return best;
    }

    private Regex GetRegex(string pattern)
    {
        if (!_regexCache.TryGetValue(pattern, out var rx))
            _regexCache[pattern] = rx = Wildcard.ToRegex(pattern);
        return rx;
    }
}
