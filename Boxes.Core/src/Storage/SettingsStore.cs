/*
 * Holds the app's user settings and loads or saves them through AppDataStore, falling back to a
 * fresh AppSettings with the defaults below when nothing is loaded.
 */
namespace Boxes.Core.Storage;

public sealed class AppSettings
{
    public bool FirstRunDone { get; set; }

    public bool AutoOrganize { get; set; }

    public bool TakeoverDesktopIcons { get; set; }
    public bool TakeoverConsentAcknowledged { get; set; }

    /// <summary>禁止拖动盒子（默认关）。</summary>
    public bool LockBoxPositions { get; set; }

    /// <summary>
    /// Most display options default to on, so a fresh AppSettings shows boxes, item labels and
    /// counts.
    /// </summary>
    public bool ShowDesktopBoxes { get; set; } = true;
    public bool DoubleClickDesktopTogglesBoxes { get; set; } = true;
    public bool BoxUseWallpaperBlur { get; set; } = true;
    /// <summary>
    /// A 0..1 opacity default, on the same scale as the per-box OverlayOpacity in BoxDefinition.
    /// </summary>
    public double BoxOverlayOpacity { get; set; } = 0.45;
    public bool AnimationsEnabled { get; set; } = true;
    public bool ShowItemLabels { get; set; } = true;
    public bool ShowItemCount { get; set; } = true;
    public bool OpenFoldersInExplorer { get; set; } = true;
}

public sealed class SettingsStore
{
    public AppSettings Load() => AppDataStore.Load<AppSettings>(AppDataStore.SettingsPath) ?? new AppSettings();
    public void Save(AppSettings settings) => AppDataStore.Save(AppDataStore.SettingsPath, settings);
}
