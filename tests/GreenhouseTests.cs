using System;
using System.IO;
using System.Linq;
using FybCommon;
using GreenhouseMod;
using Il2CppScheduleOne.ObjectScripts;
using S1API.GameTime;
using UnityEngine;
using WoodKit;
using Xunit;

// the mod keeps static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GreenhouseTests
{
    /// <summary>
    /// Built once for the class; the constructor runs per test, so the mod itself persists and only
    /// its scene state is reset.
    /// </summary>
    private static readonly GreenCore Mod = Start();
    private const string Saved = "UserData/WoodKit.Placements.json";

    private static GreenCore Start()
    {
        // The UserData folder is made inside a fresh temporary folder and that folder becomes the
        // working directory, so the relative Saved path reads and writes there.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("gh-tests").CreateSubdirectory("UserData").Parent!.FullName);
        var mod = new GreenCore();
        mod.OnInitializeMelon();
        return mod;
    }

    // each test starts in an empty world by day, as the loader would bring it up
    public GreenhouseTests()
    {
        // Unloading first clears what the previous test left, and the save is deleted before the
        // scene is brought up again so nothing from it is restored.
        Mod.OnSceneWasUnloaded(1, "Main");
        foreach (var pot in UnityEngine.Object.FindObjectsOfType<Pot>()) UnityEngine.Object.Destroy(pot.gameObject);
        File.Delete(Saved);
        (TimeManager.IsNight, Input.Pressed, GreenCore.Boost!.Value, GreenCore.NightBoost!.Value) = (false, KeyCode.None, 50f, 75f);
        // The settings and the night flag are reset to the values the tests' numbers assume: 50%
        // by day, 75% at night.
        Mod.OnSceneWasInitialized(1, "Main");
    }

    private static Placement.Placed House() => Placement.Place("gh_greenhouse", new Vector3(0, 0, 0), 0f)!;

    private static Pot Pot(Vector3 at, float speed = 1f, bool plant = true)
    {
        // A pot made with plant false holds no plant; the Use test expects such a pot not to be
        // counted among the plants growing.
        var pot = new GameObject("pot").AddComponent<Pot>();
        (pot.transform.position, pot.GrowSpeedMultiplier, pot.Plant) = (at, speed, plant ? "plant" : null);
        return pot;
    }

    // far enough on that the pots are scanned again and boosted
    private static void Frame()
    {
        // The clock is static and only grows, so it carries on from test to test.
        Time.unscaledTime += 11f;
        Mod.OnUpdate();
    }

    private static Light[] Lamps(Placement.Placed p) => p.Go.GetComponentsInChildren<Light>(true);

    [Fact]
    public void Template_HasModelGlassAndColliders()
    {
        var root = GreenModel.Template();
        Assert.Equal("Model", root.transform.GetChild(0).name);
        var names = root.GetComponentsInChildren<Transform>(true).Select(t => t.name).ToArray();
        Assert.Contains("GrowLights", names);
        Assert.Contains("LightBar3", names);
        var glass = root.GetComponentsInChildren<Renderer>(true).Single(r => r.name == "Glass");
        var m = glass.sharedMaterial!;
        // The glass is expected to be see-through: the transparent queue 3000 and depth writing
        // off, and below it casting no shadow.
        Assert.Equal(("gh_glass_clear", 3000, 0f), (m.name, m.renderQueue, m.GetFloat("_ZWrite")));
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, glass.shadowCastingMode);
        Assert.Equal(11, root.GetComponentsInChildren<BoxCollider>(true).Length);
    }

    [Fact]
    public void RoofSlopes_RunFromEaveOverTheWallToTheRidge()
    {
        var boxes = GreenModel.Template().GetComponentsInChildren<BoxCollider>(true);
        foreach (var (name, wall) in new[] { ("GH_RoofL", -GreenModel.HalfW), ("GH_RoofR", GreenModel.HalfW) })
        {
            var slope = boxes.Single(b => b.name == name);
            // Both ends of the collider's length, at plus and minus size.x/2 on its local x axis,
            // are taken into world space and sorted by height, so ends[0] is the eave end and
            // ends[1] the ridge end.
            var ends = new[] { -1, 1 }.Select(s => slope.transform.TransformPoint(new Vector3(s * slope.size.x / 2, 0, 0))).OrderBy(e => e.y).ToArray();
            // The low end must sit over the wall at eave height and the high end over the centre
            // line at ridge height, to within 1e-4.
            Assert.Equal(new[] { wall, GreenModel.Eave, 0f, GreenModel.Ridge }, new[] { ends[0].x, ends[0].y, ends[1].x, ends[1].y }, (a, b) => MathF.Abs(a - b) < 1e-4f);
        }
    }

    [Fact]
    public void Placing_SetsUpLampsAndShelter_OthersLeftAlone()
    {
        var p = Placement.Place("gh_greenhouse", new Vector3(10, 0, 0), 90f)!;
        Assert.Equal(3, Lamps(p).Length);
        // turned a quarter, its length runs along x: 3 + 0.3 from the centre
        Assert.True(FortifyApi.Sheltered(new Vector3(13.2f, 1, 0)));
        Assert.False(FortifyApi.Sheltered(new Vector3(13.3f, 1, 0)));

        // A spec with only a Build gives a placement the greenhouse code leaves alone: no state,
        // and Use returns false with no hint.
        Placement.Register(new Placement.Spec { Id = "crate", Build = () => new GameObject("crate") });
        var crate = Placement.Place("crate", new Vector3(30, 0, 0), 0f)!;
        Assert.Null(crate.State);
        Assert.False(Placement.Use(crate, default, out var hint));
        Assert.Null(hint);
    }

    [Fact]
    public void Lights_FollowTheModeAndTheNight()
    {
        var p = House();
        var bar = p.Go.GetComponentsInChildren<Renderer>(true).First(r => r.name == "LightBar1");
        // Each tuple is channel, night, expected lamps: 0 follows the night, 1 is always on, 2
        // always off, and the out-of-range -1 and 5 are expected to act as 0 and 2.
        foreach (var (channel, night, on) in new[] { (0, false, false), (0, true, true), (1, false, true), (2, true, false), (-1, true, true), (5, true, false) })
        {
            (p.Channel, TimeManager.IsNight) = (channel, night);
            Mod.OnUpdate();
            Assert.All(Lamps(p), l => Assert.Equal(on, l.enabled));
            Assert.Equal(on ? "gh_lightbar" : "gh_light_off", bar.sharedMaterial!.name);
        }
    }

    [Fact]
    public void Pots_UnderGlassGrowFasterFromTheirOwnBase()
    {
        var p = House();
        var pot = Pot(new Vector3(1, 0, 2), 1.2f);
        var outside = Pot(new Vector3(5, 0, 0));
        Frame();
        // Inside the glass by day: base 1.2 × (1 + 50%) = 1.8; the pot at x 5 is outside and keeps
        // 1.
        Assert.Equal(1.8f, pot.GrowSpeedMultiplier, 4);
        Assert.Equal(1f, outside.GrowSpeedMultiplier);
        TimeManager.IsNight = true;
        Frame();
        // At night 1.2 × 1.75 = 2.1, not 1.8 × 1.75 = 3.15, so the boost works from the pot's kept
        // base rather than stacking on the boosted speed.
        Assert.Equal(2.1f, pot.GrowSpeedMultiplier, 4);
        // lamps on by day: the better of the two
        (TimeManager.IsNight, p.Channel) = (false, 1);
        Frame();
        Assert.Equal(2.1f, pot.GrowSpeedMultiplier, 4);
        pot.transform.position = new Vector3(5, 0, 5);
        Frame();
        // Moved outside, the pot falls back exactly to its base 1.2.
        Assert.Equal(1.2f, pot.GrowSpeedMultiplier);
    }

    [Fact]
    public void Use_ShowsTheHintAndCyclesTheSavedMode()
    {
        var p = House();
        Placement.Use(p, default, out var hint);
        // With no pots inside, only the start of the hint is fixed; the rest is not checked.
        Assert.StartsWith("Greenhouse: put pots inside to grow faster    [E] Grow lights Auto    ", hint);
        Pot(new Vector3(1, 0, 1));
        Pot(new Vector3(-1, 0, 1));
        Pot(new Vector3(0, 0, 1), plant: false);
        TimeManager.IsNight = true;
        Frame();
        Assert.True(Placement.Use(p, default, out hint));
        // Three pots sit inside but only two hold a plant; at night the 75% boost applies and Auto
        // shows as on.
        Assert.Equal("Greenhouse: 2 plants growing 75% faster    [E] Grow lights Auto, on    [Hold Right Click] Pick up", hint);
        Input.Pressed = KeyCode.E;
        // With E held, every Use moves the channel on, 0 to 1 to 2 and back to 0, and each change
        // is expected in the saved file at once.
        foreach (var mode in new[] { 1, 2, 0 })
        {
            Placement.Use(p, default, out _);
            Assert.Equal(mode, p.Channel);
            Assert.Contains($"\"Channel\":{mode}", File.ReadAllText(Saved));
        }
    }

    [Fact]
    public void PickUp_DropsShelterRecordAndBoostOnTheNextFrame()
    {
        var p = House();
        var pot = Pot(new Vector3(1, 0, 1));
        Frame();
        Placement.Remove(p);
        // OnUpdate without moving the clock: dropping the boost and shelter is expected on this
        // very frame, not after the next scan, and the saved list becomes empty.
        Mod.OnUpdate();
        Assert.Equal(1f, pot.GrowSpeedMultiplier);
        Assert.False(FortifyApi.Sheltered(new Vector3(0, 1, 0)));
        Assert.Equal("[]", File.ReadAllText(Saved));
    }

    [Fact]
    public void SceneChange_DropsSheltersAndKeptState()
    {
        House();
        var pot = Pot(new Vector3(1, 0, 1));
        Frame();
        // Only the unload of scene 1, Main, clears shelters; another scene's unload leaves them.
        Mod.OnSceneWasUnloaded(2, "Menu");
        Assert.True(FortifyApi.Sheltered(new Vector3(0, 1, 0)));
        Mod.OnSceneWasUnloaded(1, "Main");
        Assert.False(FortifyApi.Sheltered(new Vector3(0, 1, 0)));
        // the kept base is gone, so the game's speed now is the pot's base
        pot.GrowSpeedMultiplier = 2f;
        Mod.OnSceneWasInitialized(1, "Main");
        Frame();
        // 2 × (1 + 50%) = 3: the speed set by hand is taken as the new base.
        Assert.Equal(3f, pot.GrowSpeedMultiplier);
    }

    [Fact]
    public void Settings_ChangeTheBoost()
    {
        House();
        var pot = Pot(new Vector3(1, 0, 1));
        GreenCore.Boost!.Value = 100f;
        Frame();
        // 1 × (1 + 100%) = 2 by day.
        Assert.Equal(2f, pot.GrowSpeedMultiplier);
        (TimeManager.IsNight, GreenCore.NightBoost!.Value) = (true, 200f);
        Frame();
        // At night with NightBoost at 200: 1 × (1 + 200%) = 3.
        Assert.Equal(3f, pot.GrowSpeedMultiplier);
    }

    [Fact]
    public void Restore_BringsTheGreenhouseBackInItsMode()
    {
        var p = Placement.Place("gh_greenhouse", new Vector3(4, 0, 7), 0f)!;
        // One press moves the new greenhouse from Auto to channel 1, then the key is released
        // before the scene is reloaded so no later call sees it held.
        Input.Pressed = KeyCode.E;
        Placement.Use(p, default, out _);
        Input.Pressed = KeyCode.None;
        Mod.OnSceneWasUnloaded(1, "Main");
        Placement.Placed? back = null;
        Action<Placement.Placed> seen = q => back = q;
        // Created is hooked only around the reload to catch the placement restored from the save
        // file, then unhooked so it does not reach other tests.
        Placement.Created.Add(seen);
        Mod.OnSceneWasInitialized(1, "Main");
        Placement.Created.Remove(seen);
        // The restored greenhouse keeps its saved channel 1 and its position x 4, z 7, and with
        // channel 1 its lamps are on by day.
        Assert.Equal((1, 4f, 7f), (back!.Channel, back.Go.transform.position.x, back.Go.transform.position.z));
        Assert.All(Lamps(back), l => Assert.True(l.enabled));
        Assert.True(FortifyApi.Sheltered(new Vector3(4, 1, 7)));
    }
}
