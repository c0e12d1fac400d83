/*
 * Tests the box file helpers on real files in the temporary folder from TempDirTest. Covered are
 * the choice of drop effect, copying or moving dropped paths into real or virtual boxes, renaming
 * with numbered fallbacks, and registering paths in a virtual box. Each test checks both return
 * values and what ended up on disk.
 */
using Boxes.Core.Files;
using Boxes.Core.Models;

namespace Boxes.Core.Tests;

public class BoxFilesTests : TempDirTest
{
    /// <summary>
    /// With every effect allowed, the preference order alone decides the result.
    /// </summary>
    const BoxDropEffect All = BoxDropEffect.Copy | BoxDropEffect.Move | BoxDropEffect.Link;

    /// <summary>
    /// Rows read as targetVirtual, atRoot, sourceVirtualRoot, control, allowed, expected. A virtual
    /// target away from its root gets None. At its root it moves from another virtual root (copies
    /// with Control held) and links from a normal source. A real target falls back to Copy when
    /// Move is not allowed, and gets None when only Move is allowed with Control held.
    /// </summary>
    [Theory]
    [InlineData(true, false, true, false, All, BoxDropEffect.None)]
    [InlineData(true, true, true, false, All, BoxDropEffect.Move)]
    [InlineData(true, true, true, true, All, BoxDropEffect.Copy)]
    [InlineData(true, true, false, false, All, BoxDropEffect.Link)]
    [InlineData(false, false, false, false, BoxDropEffect.Copy | BoxDropEffect.Link, BoxDropEffect.Copy)]
    [InlineData(false, true, false, true, BoxDropEffect.Move, BoxDropEffect.None)]
    public void Choose_PicksTheFirstPreferredAllowedEffect(bool targetVirtual, bool atRoot, bool sourceVirtualRoot,
        bool control, BoxDropEffect allowed, BoxDropEffect expected)
        => Assert.Equal(expected, BoxDropPolicy.Choose(targetVirtual, atRoot, sourceVirtualRoot, control, allowed));

    [Fact]
    public void Receive_CopyKeepsTheSource_MoveReportsAndClearsTheVirtualSource()
    {
        var copied = Touch("desk/copied.txt");
        var moved = Touch("desk/moved.txt");
        var boxDir = Dir("box");
        var target = new BoxDefinition { FolderPath = boxDir };
        var source = new BoxDefinition();
        VirtualBoxContents.Add(source, moved);

        // The missing path is skipped, so only the existing file is reported as copied, and its
        // source stays.
        var copyDone = BoxFileTransfer.Receive(target, true, boxDir, [copied, Path.Combine(Root, "missing.txt")], copy: true);
        // The move overload reports each old and new path pair in rewrites and drops the moved
        // path from the virtual source box.
        var moveDone = BoxFileTransfer.Receive(target, true, boxDir, [moved], false, source, out var rewrites);

        Assert.Equal([copied], copyDone);
        Assert.True(File.Exists(copied) && File.Exists(Path.Combine(boxDir, "copied.txt")));
        Assert.Equal([moved], moveDone);
        Assert.Equal([(moved, Path.Combine(boxDir, "moved.txt"))], rewrites);
        Assert.False(File.Exists(moved));
        Assert.Empty(source.MemberPaths);
    }

    [Fact]
    public void Receive_VirtualTargetRegistersPathsAtItsRootOnly()
    {
        var file = Touch("desk/a.txt");
        var target = new BoxDefinition();

        // A virtual target accepts nothing away from its root and only registers the path at its
        // root, leaving the file where it is.
        Assert.Empty(BoxFileTransfer.Receive(target, false, "", [file], copy: false));
        Assert.Equal([file], BoxFileTransfer.Receive(target, true, "", [file], copy: false));

        Assert.Equal([file], target.MemberPaths);
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void Rename_RenamesAndGivesANumberedNameWhenTaken()
    {
        var file = Touch("dir/a.txt");
        Touch("dir/b.txt");

        // b.txt is taken, so the rename lands on b (2).txt; UniquePath then skips both names and
        // offers b (3).txt.
        Assert.True(FileOps.Rename(file, "b.txt", out var renamed));

        Assert.Equal(Path.Combine(Root, "dir", "b (2).txt"), renamed);
        Assert.False(File.Exists(file));
        Assert.Equal(Path.Combine(Root, "dir", "b (3).txt"), FileOps.UniquePath(Path.Combine(Root, "dir"), "b.txt"));
    }

    /// <summary>
    /// Blank, dot-only, a trailing dot or space, a path separator and the unchanged name all return
    /// false and leave the file in place.
    /// </summary>
    [Theory]
    [InlineData(" ")]
    [InlineData("..")]
    [InlineData("name.")]
    [InlineData("name ")]
    [InlineData("sub/name")]
    [InlineData("a.txt")]
    public void Rename_RefusesBadOrUnchangedNames(string newName)
    {
        var file = Touch("dir/a.txt");

        Assert.False(FileOps.Rename(file, newName));
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void VirtualBoxContents_AddRemoveRelocateAndList()
    {
        var folder = Dir("docs");
        var file = Touch("docs/a.txt");
        var gone = Touch("gone.txt");
        var box = new BoxDefinition();

        Assert.True(VirtualBoxContents.Add(box, folder + "/"));
        Assert.True(VirtualBoxContents.Add(box, file));
        // A path that normalizes to one already present is rejected as a duplicate. A nonexistent
        // path and any add to a box with a FolderPath are rejected as well.
        Assert.False(VirtualBoxContents.Add(box, Path.Combine(folder, ".", "a.txt")));
        Assert.False(VirtualBoxContents.Add(box, Path.Combine(Root, "nothing.txt")));
        Assert.False(VirtualBoxContents.Add(new BoxDefinition { FolderPath = folder }, file));
        // A path that later disappears stays registered and is listed with Exists false and
        // DateTime.MinValue.
        Assert.True(VirtualBoxContents.Add(box, gone));
        File.Delete(gone);

        Assert.Equal(1, VirtualBoxContents.Remove(box, [file]));
        VirtualBoxContents.Relocate(box, folder, Path.Combine(Root, "moved"));
        var items = VirtualBoxContents.GetItems(box);

        Assert.Equal([Path.Combine(Root, "moved"), gone], box.MemberPaths);
        Assert.Equal(("gone.txt", false, DateTime.MinValue), (items[1].Name, items[1].Exists, items[1].LastWriteTime));

        var drive = new BoxDefinition();
        // A drive root and a folder on it can both be members; the root does not absorb the
        // folder.
        Assert.True(VirtualBoxContents.Add(drive, Path.GetPathRoot(Root)!));
        Assert.True(VirtualBoxContents.Add(drive, folder));
        Assert.Equal([Path.GetPathRoot(Root)!, folder], drive.MemberPaths);
    }
}
