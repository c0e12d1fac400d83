/*
 * Checks that UiOptions, a set of static flags, raises Changed only on a real change and keeps the
 * folder preference when its argument is omitted.
 */
using Boxes.Overlay.Services;

namespace Boxes.Core.Tests;

public class UiOptionsTests
{
    [Fact]
    public void Apply_RaisesChangedOnlyWhenAValueDiffers_AndNullKeepsTheFolderPreference()
    {
        var raised = 0;
        UiOptions.Changed += () => raised++;
        // The options are static and outlive each test, so this call fixes a known baseline before
        // the counter is reset.
        UiOptions.Apply(true, false, true, true, false);
        raised = 0;

        // The omitted last argument leaves OpenFoldersInExplorer at its earlier false.
        UiOptions.Apply(true, false, true, true);
        Assert.Equal(0, raised);
        Assert.False(UiOptions.OpenFoldersInExplorer);

        UiOptions.Apply(true, true, true, true);
        Assert.Equal(1, raised);
        Assert.True(UiOptions.LockBoxPositions);
        Assert.False(UiOptions.OpenFoldersInExplorer);
    }
}
