/*
 * Decides whether a box can take a drop and which single drop effect to apply, using only booleans
 * and a flag set of allowed effects.
 */
namespace Boxes.Core.Files;

/// <summary>Pure drop rules for user boxes. Virtual boxes cannot accept drops inside nested folders.</summary>
public static class BoxDropPolicy
{
    public static bool CanReceive(bool isVirtual, bool atRoot)
        => atRoot || !isVirtual;

    public static BoxDropEffect Choose(
        bool targetVirtual,
        bool atRoot,
        bool sourceVirtualRoot,
        bool control,
        BoxDropEffect allowed)
    {
        if (!CanReceive(targetVirtual, atRoot)) return BoxDropEffect.None;
        // Lists the candidate effects in order of preference, and the first one present in allowed
        // is returned. For example, a plain drag from a virtual root onto a virtual box with only
        // Copy allowed skips Move and Link and yields Copy. If no candidate overlaps allowed, the
        // enum's default value is returned.
        BoxDropEffect[] ordered = targetVirtual
            ? (sourceVirtualRoot
                ? (control ? [BoxDropEffect.Copy, BoxDropEffect.Link]
                    : [BoxDropEffect.Move, BoxDropEffect.Link, BoxDropEffect.Copy])
                : [BoxDropEffect.Link, BoxDropEffect.Copy])
            : (control ? [BoxDropEffect.Copy]
                : [BoxDropEffect.Move, BoxDropEffect.Copy]);
        return ordered.FirstOrDefault(effect => (allowed & effect) != 0);
    }
}
