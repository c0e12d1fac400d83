/*
 * Tests quick search ranking over folder and single-file scopes, member-only search, and how
 * folder listing shows desktop.ini and shortcuts.
 */
using Boxes.Core.Files;
using Boxes.Core.Shell;

namespace Boxes.Core.Tests;

public class QuickSearchTests : TempDirTest
{
    [Fact]
    public void Search_RanksNameStartThenContainsThenPath()
    {
        var scope = Dir("report-scope");
        Touch("report-scope/zzz.txt");
        Touch("report-scope/my-report.doc");
        Touch("report-scope/Report.txt");
        Touch("report-scope/ReportTool.lnk");
        var single = Touch("other/reporting.md");

        // Name-start matches come first, then name-contains matches, then zzz.txt, which matches
        // only through its scope's folder name. The blank scope adds nothing.
        var hits = QuickSearch.Search([("桌面", scope), ("单个", single), ("空", " ")], "report");

        Assert.Equal(["Report.txt", "reporting.md", "ReportTool", "my-report.doc", "zzz.txt"], hits.Select(h => h.Name));
        Assert.Equal("单个", hits[1].SourceName);
        // An empty query with maxResults 0 still returns one hit.
        Assert.Single(QuickSearch.Search([("桌面", scope)], "", maxResults: 0));
    }

    [Fact]
    public void SearchMembers_MatchesMembersOnly_NotWhatIsInsideThem()
    {
        var folder = Dir("reports");
        Touch("reports/report-inner.txt");

        // The folder member matches by its own name, its inner file is not searched, and the
        // missing member yields nothing.
        var hits = QuickSearch.SearchMembers(
            [("报告", folder + "/"), ("丢失", Path.Combine(Root, "report-gone.txt"))], "report");

        Assert.Equal([new QuickSearchHit("reports", folder + "/", true, "报告")], hits);
    }

    [Fact]
    public void GetItems_HidesDesktopIni_AndShowsShortcutsWithoutExtension()
    {
        var desktop = Dir("desktop");
        Touch("desktop/desktop.ini");
        Touch("desktop/Editor.lnk");
        Dir("desktop/Projects");

        var items = FolderProvider.GetItems(desktop).OrderBy(i => i.Name).ToList();

        Assert.Equal(["Editor", "Projects"], items.Select(i => i.Name));
        Assert.Equal((Path.Combine(desktop, "Editor.lnk"), false, true), (items[0].FullPath, items[0].IsFolder, items[0].Exists));
        Assert.True(items[1].IsFolder);
    }
}
