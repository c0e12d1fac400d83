/*
 * Tests the deletion staging area, whose pending count carries across calls. Staging moves items
 * out of place, and UndoAll puts them back, using a numbered name when the original is taken.
 * UndoAll keeps what it cannot restore, and TakeStagedPaths hands out only items still present.
 */
using Boxes.Core.Files;

namespace Boxes.Core.Tests;

public class DeletionStagerTests : TempDirTest
{
    [Fact]
    public void UndoAll_PutsStagedItemsBack_WithANumberedNameWhenTheOriginalIsTaken()
    {
        var file = Touch("desk/a.txt", "old");
        var folder = Dir("desk/folder");
        Touch("desk/folder/inner.txt");

        // The missing path is not staged, so only two items come back.
        var staged = DeletionStager.Stage([file, folder, Path.Combine(Root, "missing.txt")]);
        Assert.Equal([file, folder], staged.Select(s => s.OriginalPath));
        Assert.False(File.Exists(file) || Directory.Exists(folder));
        Assert.Equal(2, DeletionStager.PendingCount);
        Touch("desk/a.txt", "new");

        Assert.Equal(2, DeletionStager.UndoAll());

        Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "desk", "a (2).txt")));
        Assert.True(File.Exists(Path.Combine(folder, "inner.txt")));
        Assert.Equal(0, DeletionStager.PendingCount);
    }

    [Fact]
    public void UndoAll_KeepsAnItemWhoseFolderIsGone()
    {
        var file = Touch("gone/a.txt");
        DeletionStager.Stage([file]);
        Directory.Delete(Path.Combine(Root, "gone"));

        Assert.Equal(0, DeletionStager.UndoAll());
        Assert.Equal(1, DeletionStager.PendingCount);
    }

    [Fact]
    public void TakeStagedPaths_HandsOutWhatIsStillStaged_AndForgetsWhatIsGone()
    {
        var staged = DeletionStager.Stage([Touch("a.txt"), Touch("b.txt")]);
        // With one staged copy deleted by hand, only the other is returned and the pending count
        // ends at one.
        File.Delete(staged[0].StagedPath);

        Assert.Equal([staged[1].StagedPath], DeletionStager.TakeStagedPaths());
        Assert.Equal(1, DeletionStager.PendingCount);
    }
}
