/*
 * Tests one-off organizing of a desktop folder into boxes, with the built-in rules from RulesStore
 * and with hand-written rules. It checks that real boxes receive moved files, virtual boxes only
 * register paths and box folders themselves are never moved. It also checks that a rule whose
 * target box is missing calls the ensure-box callback.
 */
using Boxes.Core.Files;
using Boxes.Core.Models;
using Boxes.Core.Rules;
using Boxes.Core.Shell;
using Boxes.Core.Storage;

namespace Boxes.Core.Tests;

public class OrganizerTests : TempDirTest
{
    [Fact]
    public void OrganizeOnce_WithBuiltInRules_FillsRealAndVirtualBoxes()
    {
        var desktop = Dir("desktop");
        Touch("desktop/photo.JPG");
        Touch("desktop/paper.pdf");
        Touch("desktop/unknown.xyz");
        var pictures = new BoxDefinition { Title = "图片", FolderPath = Dir("boxes/pictures") };
        var documents = new BoxDefinition { Title = "文档" };

        // Moved counts both the file moved into the real box and the path registered in the
        // virtual one. The .JPG match ignores case, and the unmatched file stays on the desktop.
        var result = Organizer.OrganizeOnce(desktop, [pictures, documents], new RulesStore().Load().Rules);

        Assert.Equal(new OrganizeResult(2, 0), result);
        Assert.True(File.Exists(Path.Combine(pictures.FolderPath, "photo.JPG")));
        Assert.Equal([Path.Combine(desktop, "paper.pdf")], documents.MemberPaths);
        Assert.Equal(["paper.pdf", "unknown.xyz"], Directory.GetFiles(desktop).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void OrganizeOnce_NeverMovesABoxFolder_AndHigherPriorityWinsWithTiesKeepingTheFirst()
    {
        var desktop = Dir("desktop");
        var first = new BoxDefinition { Title = "First", FolderPath = Dir("desktop/first-box") };
        var second = new BoxDefinition { Title = "Second", FolderPath = Dir("desktop/second-box") };
        Dir("desktop/project");
        Touch("desktop/a.txt");
        Touch("desktop/b.log");
        RuleDefinition[] rules =
        [
            new() { Pattern = "*", MatchFiles = false, MatchFolders = true, TargetBoxTitle = "Second" },
            new() { Pattern = "*.txt", TargetBoxTitle = "First", Priority = 5 },
            new() { Pattern = "*.txt", TargetBoxTitle = "Second", Priority = 5 },
            new() { Pattern = "*.log", TargetBoxTitle = "First", Priority = 1 },
            new() { Pattern = "*.log", TargetBoxTitle = "Second", Priority = 9 },
        ];

        // The folder rule also matches first-box and second-box, yet only project moves. The .txt
        // tie at priority 5 goes to the earlier rule (First), and .log goes to priority 9
        // (Second).
        var result = Organizer.OrganizeOnce(FolderProvider.GetItems(desktop), [first, second], rules);

        Assert.Equal(3, result.Moved);
        Assert.True(Directory.Exists(first.FolderPath));
        Assert.True(File.Exists(Path.Combine(first.FolderPath, "a.txt")));
        Assert.True(File.Exists(Path.Combine(second.FolderPath, "b.log")));
        Assert.True(Directory.Exists(Path.Combine(second.FolderPath, "project")));
    }

    [Fact]
    public void OrganizeOnce_AsksEnsureBoxForAMissingTargetBox()
    {
        var desktop = Dir("desktop");
        Touch("desktop/song.mp3");
        var created = new List<string>();

        // No boxes exist, so the mp3 match asks the callback to create its target box by title.
        Organizer.OrganizeOnce(desktop, [], new RulesStore().Load().Rules, title =>
        {
            created.Add(title);
            return new BoxDefinition { Title = title };
        });

        Assert.Equal(["音视频"], created);
    }
}
