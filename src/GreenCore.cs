using MelonLoader;
using WoodKit;

[assembly: MelonInfo(typeof(GreenhouseMod.GreenCore), "Greenhouse", "1.0.0", "GreenhouseMod")]

namespace GreenhouseMod;

/// The mod as the loader creates it: its settings, the greenhouse registered with the placement kit,
/// and the frame and scene calls handed on.
public sealed class GreenCore : MelonMod
{
    /// Growth boost in %, with the lamps off and with them lit after dark.
    public static MelonPreferences_Entry<float>? Boost;
    public static MelonPreferences_Entry<float>? NightBoost;

    public override void OnInitializeMelon()
    {
        Kit.Log = LoggerInstance;
        var prefs = MelonPreferences.CreateCategory("Greenhouse");
        Boost = prefs.CreateEntry("Boost", 50f);
        NightBoost = prefs.CreateEntry("NightBoost", 75f);
        Placement.Register(new Placement.Spec { Id = "gh_greenhouse", Build = GreenModel.Template });
        Placement.Created.Add(Greenhouses.OnCreated);
        Placement.Removed.Add(Greenhouses.OnRemoved);
        Placement.Users.Add(Greenhouses.TryUse);
    }

    public override void OnUpdate() => Greenhouses.Update();

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        if (sceneName == "Main") Placement.Restore();
    }

    public override void OnSceneWasUnloaded(int buildIndex, string sceneName)
    {
        if (sceneName == "Main") Greenhouses.Reset();
    }
}
