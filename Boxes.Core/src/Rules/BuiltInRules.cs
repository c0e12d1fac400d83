/*
 * Supplies the default rule set, where each entry maps a group of file extensions to a box title
 * and earlier entries carry higher priorities.
 */
using Boxes.Core.Models;

namespace Boxes.Core.Rules;

public static class BuiltInRules
{
    /// <summary>
    /// These are shared instances whose Ids are fixed once per process. RulesStore copies each into
    /// a new RuleDefinition, so editing the loaded rules does not change these.
    /// </summary>
    public static IReadOnlyList<RuleDefinition> Defaults { get; } =
    [
        new() { Name = "图片", Pattern = "*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.webp;*.ico;*.svg", TargetBoxTitle = "图片", Priority = 50 },
        new() { Name = "文档", Pattern = "*.doc;*.docx;*.xls;*.xlsx;*.ppt;*.pptx;*.pdf;*.txt;*.md;*.csv", TargetBoxTitle = "文档", Priority = 40 },
        new() { Name = "压缩包", Pattern = "*.zip;*.rar;*.7z;*.tar;*.gz;*.iso", TargetBoxTitle = "压缩包", Priority = 30 },
        new() { Name = "音视频", Pattern = "*.mp3;*.wav;*.flac;*.ape;*.mp4;*.mkv;*.avi;*.mov", TargetBoxTitle = "音视频", Priority = 20 },
        new() { Name = "快捷方式", Pattern = "*.lnk;*.url", TargetBoxTitle = "软件", MatchFolders = false, Priority = 10 }
    ];
}
