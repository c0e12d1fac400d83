/*
 * Reads and writes the rule document through AppDataStore.
 */
using Boxes.Core.Models;
using Boxes.Core.Rules;

namespace Boxes.Core.Storage;

public sealed class RulesStore
{
    public RulesDocument Load()
    {
        var doc = AppDataStore.Load<RulesDocument>(AppDataStore.RulesPath);
        // Only a document marked Initialized is returned as loaded. A missing or uninitialized
        // document is replaced by copies of the built-in rules, still flagged false, so every load
        // starts from the defaults until a caller saves with the flag set.
        if (doc is { Initialized: true }) return doc;
        return new RulesDocument
        {
            Initialized = false,
            Rules = BuiltInRules.Defaults.Select(r => new RuleDefinition
            {
                Id = r.Id,
                Name = r.Name,
                Pattern = r.Pattern,
                MatchFiles = r.MatchFiles,
                MatchFolders = r.MatchFolders,
                TargetBoxTitle = r.TargetBoxTitle,
                Priority = r.Priority
            }).ToList()
        };
    }

    public void Save(RulesDocument document) => AppDataStore.Save(AppDataStore.RulesPath, document);
}
