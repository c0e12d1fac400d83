/*
 * Turns a semicolon-separated wildcard list into one case-insensitive regex anchored at both ends,
 * where * matches any run of characters and ? matches exactly one.
 */
using System.Text.RegularExpressions;

namespace Boxes.Core.Rules;

/// <summary>Converts user-facing wildcard patterns (*.jpg;*.png) into full-match regexes. Pure, side-effect free.</summary>
public static class Wildcard
{
    public static Regex ToRegex(string pattern)
    {
        var alternatives = pattern.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // If only separators or blanks are given, the raw text is used instead, so ";" matches
        // just the literal ";".
        if (alternatives.Length == 0) alternatives = [pattern];
        var body = string.Join("|", alternatives.Select(Regex.Escape)
            .Select(escaped => escaped.Replace("\\*", ".*").Replace("\\?", ".")));
        return new Regex("^(?:" + body + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
