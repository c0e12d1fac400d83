/*
 * Exercises the JSON stores, the legacy folder migration, the log writer and the zip backup
 * against files under the temporary Root, where the data folder resolves to
 * Root/localappdata/ZhuoYu. Each test saves through one store instance and reads back through a
 * fresh one, so every assertion reflects what reached disk.
 */
using System.IO.Compression;
using Boxes.Core.Files;
using Boxes.Core.Models;
using Boxes.Core.Rules;
using Boxes.Core.Storage;

namespace Boxes.Core.Tests;

public class StorageTests : TempDirTest
{
    [Fact]
    public void Stores_RoundTripLayoutSettingsAndRules()
    {
        var box = new BoxDefinition { Title = "文档", MemberPaths = ["/a"], ViewMode = BoxViewMode.List, IsVirtual = true };
        new LayoutStore().Save(new LayoutDocument { Boxes = [box], CoordinateSpace = 2 });
        new SettingsStore().Save(new AppSettings { ShowDesktopBoxes = false, BoxOverlayOpacity = 0.7 });
        new RulesStore().Save(new RulesDocument { Initialized = true, Rules = [new() { Name = "mine", Pattern = "*.x" }] });

        var layout = new LayoutStore().Load();
        var settings = new SettingsStore().Load();

        // The original box Id and the non-ASCII title must survive serialization unchanged.
        Assert.Equal((2, box.Id, "文档", BoxViewMode.List, true), (layout.CoordinateSpace, layout.Boxes[0].Id,
            layout.Boxes[0].Title, layout.Boxes[0].ViewMode, layout.Boxes[0].IsVirtual));
        Assert.Equal(["/a"], layout.Boxes[0].MemberPaths);
        Assert.Equal((false, 0.7), (settings.ShowDesktopBoxes, settings.BoxOverlayOpacity));
        Assert.Equal("mine", Assert.Single(new RulesStore().Load().Rules).Name);
        Assert.True(File.Exists(Path.Combine(Root, "localappdata", "ZhuoYu", "rules.json")));
    }

    [Fact]
    public void Stores_GiveDefaultsForUninitializedRulesAndUnreadableFiles()
    {
        // Saving without setting Initialized marks the rules as not yet initialized, which Load
        // treats as a reason to return the built-in set.
        new RulesStore().Save(new RulesDocument { Rules = [new() { Name = "mine" }] });
        // Malformed settings JSON must fall back to defaults instead of throwing, and the layout
        // file is never written in this test, so it loads as empty.
        File.WriteAllText(AppDataStore.SettingsPath, "{ not json");

        var rules = new RulesStore().Load();

        Assert.False(rules.Initialized);
        Assert.Equal(BuiltInRules.Defaults.Select(r => r.Name), rules.Rules.Select(r => r.Name));
        // Load returns a copy of the built-in rule, not the shared default object itself.
        Assert.NotSame(BuiltInRules.Defaults[0], rules.Rules[0]);
        Assert.True(new SettingsStore().Load().ShowDesktopBoxes);
        Assert.Empty(new LayoutStore().Load().Boxes);
    }

    [Fact]
    public void AppendLog_NeverThrows()
    {
        Directory.CreateDirectory(AppDataStore.RootDir);
        // A directory named app.log makes the log file impossible to open, so AppendLog has to
        // swallow the write failure.
        Directory.CreateDirectory(Path.Combine(AppDataStore.RootDir, "app.log"));

        AppDataStore.AppendLog("日志写不进去");
    }

    [Fact]
    public void MigrateLegacyDataFolder_MovesTheLegacyFolderOnlyWhenTheNewOneIsMissing()
    {
        Touch("localappdata/Boxes/settings.json", "{}");

        // The new folder is missing here, so the legacy Boxes folder moves over; the second call
        // finds the new folder present and leaves the legacy layout.json where it is.
        AppDataStore.MigrateLegacyDataFolder();
        Touch("localappdata/Boxes/layout.json", "{}");
        AppDataStore.MigrateLegacyDataFolder();

        Assert.Equal(["settings.json"], Directory.GetFiles(AppDataStore.RootDir).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(Root, "localappdata", "Boxes", "layout.json")));
    }

    [Fact]
    public void ConfigBackup_ExportThenImportRestoresTheFiles()
    {
        var zip = Path.Combine(Root, "backup", "config.zip");
        new SettingsStore().Save(new AppSettings { AutoOrganize = true });
        new LayoutStore().Save(new LayoutDocument { CoordinateSpace = 1 });

        // The return value counts the files archived, here settings and layout, so 2.
        Assert.Equal(2, ConfigBackup.Export(zip));
        new SettingsStore().Save(new AppSettings());
        File.Delete(AppDataStore.LayoutPath);

        Assert.Equal(2, ConfigBackup.Import(zip));
        Assert.True(new SettingsStore().Load().AutoOrganize);
        Assert.Equal(1, new LayoutStore().Load().CoordinateSpace);
    }

    [Fact]
    public void ConfigBackup_RefusesBadBackupsAndEmptyExports()
    {
        var zip = Path.Combine(Root, "config.zip");
        // With no config files present, Export throws and leaves no zip behind.
        Assert.Throws<InvalidOperationException>(() => ConfigBackup.Export(zip));
        Assert.False(File.Exists(zip));

        new SettingsStore().Save(new AppSettings { AutoOrganize = true });
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("layout.json").Open())) writer.Write("{}");
            using (var writer = new StreamWriter(archive.CreateEntry("settings.json").Open())) writer.Write("{ broken");
        }

        // Every entry is parsed before anything is written, so the broken settings entry aborts
        // the import with the current settings intact and no layout file created.
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => ConfigBackup.Import(zip));
        Assert.True(new SettingsStore().Load().AutoOrganize);
        Assert.False(File.Exists(AppDataStore.LayoutPath));

        File.Delete(zip);
        // An archive with no recognized entry is rejected instead of reporting zero files
        // imported.
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create)) archive.CreateEntry("other.json");
        Assert.Throws<InvalidOperationException>(() => ConfigBackup.Import(zip));
    }
}
