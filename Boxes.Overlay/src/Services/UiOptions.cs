/*
 * Keeps process-wide display settings that Apply replaces all at once. Changed fires only once per
 * call, and only when at least one value actually differs.
 */
using System;

namespace Boxes.Overlay.Services;

public static class UiOptions
{
    public static bool AnimationsEnabled { get; private set; } = true;
    public static bool LockBoxPositions { get; private set; }
    public static bool ShowItemLabels { get; private set; } = true;
    public static bool ShowItemCount { get; private set; } = true;
    public static bool OpenFoldersInExplorer { get; private set; } = true;

    public static event Action? Changed;

    public static void Apply(
        bool animations,
        bool lockPositions,
        bool showLabels,
        bool showCount,
        bool? openFoldersInExplorer = null)
    {
        // A null folder preference keeps the current value; for example, Apply(true, false, true,
        // true) leaves OpenFoldersInExplorer unchanged.
        var folderPref = openFoldersInExplorer ?? OpenFoldersInExplorer;
        // The comparison must run before the assignments, because afterwards every property would
        // already equal its argument.
        var changed = animations != AnimationsEnabled
                      || lockPositions != LockBoxPositions
                      || showLabels != ShowItemLabels
                      || showCount != ShowItemCount
                      || folderPref != OpenFoldersInExplorer;
        AnimationsEnabled = animations;
        LockBoxPositions = lockPositions;
        ShowItemLabels = showLabels;
        ShowItemCount = showCount;
        OpenFoldersInExplorer = folderPref;
        if (changed)
            Changed?.Invoke();
    }
}
