using MelonLoader;

namespace WoodKit;

/// What the kit shares with the mod built on it.
public static class Kit
{
    /// The mod's logger, set by the mod on start.
    public static MelonLogger.Instance? Log;
}
