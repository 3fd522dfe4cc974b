using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.ObjectScripts;
using S1API;
using WoodKit;
using static WoodKit.Placement;

namespace GreenhouseMod;

/// The Greenhouse. A glass shelter you walk into — the rain stops once you are
/// inside. Pots inside it grow faster, and three grow lamps light up after dark,
/// or always, or never, as the player sets them.
internal static class Greenhouses
{
    /// <summary>
    /// One per placed greenhouse. It is kept in All and in the placed object's State, so both
    /// OnRemoved and TryUse can reach it.
    /// </summary>
    private sealed class House
    {
        public Placed P = null!;
        public Transform? Lights;              // the GrowLights node of the model
        public Renderer[] Bars = null!;        // its light bars
        public Material? BarOn;
        public Light[] Lamps = null!;
        public string Key = "";
        /// <summary>
        /// -1 matches neither lit (1) nor unlit (0), so the first Refresh always applies the look.
        /// </summary>
        public int Shown = -1;
    }

    /// <summary>
    /// The index is the placed object's Channel, and the order must match the switch in LightsOn: 0
    /// Auto, 1 On, 2 Off.
    /// </summary>
    private static readonly string[] Modes = { "Auto", "On", "Off" };
    private static readonly List<House> All = new();

    private static bool Night
    {
        // If the time manager throws, this reads as day, so Auto leaves the lamps off.
        get { try { return S1API.GameTime.TimeManager.IsNight; } catch { return false; } }
    }

    public static void Reset()
    {
        // every shelter goes with its greenhouse, so none outlives the list
        foreach (var h in All) FybCommon.FortifyApi.RemoveShelter(h.Key);
        All.Clear();
        BaseSpeed.Clear();
        _pots = null;
        // Far enough in the past that the next boost pass rescans the pots at once.
        _potsAt = -100f;
    }


    public static void OnCreated(Placed p)
    {
        if (p?.Spec?.Id != "gh_greenhouse" || p.Go == null) return;
        // The instance id keeps keys apart between live greenhouses, and the key is how the
        // shelter is removed later.
        var h = new House { P = p, Key = "gh_" + p.Go.GetInstanceID() };

        // the light bars under the GrowLights node; the first one's material is
        // the lit look
        h.Lights = Find(p.Go.transform, "GrowLights");
        if (h.Lights != null)
        {
            var rs = new List<Renderer>();
            foreach (var r in h.Lights.GetComponentsInChildren<Renderer>(true))
                if (r.gameObject.name.StartsWith("LightBar", StringComparison.Ordinal)) rs.Add(r);
            h.Bars = rs.ToArray();
            // Read before Refresh runs below, which may turn every bar to LightOff.
            if (h.Bars.Length > 0) h.BarOn = h.Bars[0].sharedMaterial;

            // three point lights in a row under the roof, without shadows
            var lamps = new List<Light>();
            foreach (float x in new[] { -1f, 0f, 1f })
            {
                var lg = new GameObject("GH_Lamp");
                lg.transform.SetParent(p.Go.transform, false);
                // 2.35 sits between the eave (2.2) and the ridge (3.3).
                lg.transform.localPosition = new Vector3(x, 2.35f, 0f);
                var l = lg.AddComponent<Light>();
                l.type = LightType.Point;
                l.range = 4.5f;
                l.intensity = 1.2f;
                l.color = new Color(0.95f, 0.45f, 1f);
                l.shadows = LightShadows.None;
                lamps.Add(l);
            }
            h.Lamps = lamps.ToArray();
        }

        p.State = h;
        All.Add(h);

        // the shelter is the greenhouse's own volume, with a little margin
        // Margin 0.3 gives a shelter of ±2.35 across and ±3.25 along, against ±2.05 and ±2.95 for
        // pots.
        FybCommon.FortifyApi.AddShelter(h.Key, point => Inside(p.Go, point, 0.3f));
        Refresh(h);
    }

    public static void OnRemoved(Placed p)
    {
        if (p?.State is not House h) return;
        FybCommon.FortifyApi.RemoveShelter(h.Key);
        All.Remove(h);
        // Forces a boost pass on the next Update, so pots that stood in this greenhouse go back to
        // their base speed at once.
        _nextBoost = 0f;
    }

    // finds a node by name anywhere under t
    private static Transform? Find(Transform t, string name)
    {
        if (t == null) return null;
        if (t.name == name) return t;
        for (var i = 0; i < t.childCount; i++)
        {
            // Depth first; the first match wins.
            var r = Find(t.GetChild(i), name);
            if (r != null) return r;
        }
        return null;
    }


    /// Whether a point is under the cover — inside the walls, below the ridge. The
    /// margin widens the walls, as the rain shelter does.
    private static bool Inside(GameObject go, Vector3 world, float margin = 0f)
    {
        if (go == null) return false;
        var v = go.transform.InverseTransformPoint(world);
        return Mathf.Abs(v.x) <= 2.05f + margin
            && Mathf.Abs(v.z) <= 2.95f + margin
            && v.y > -0.6f && v.y < GreenModel.Ridge;
    }

    /// <summary>
    /// An out-of-range channel acts as Auto below 0 and as Off above 2.
    /// </summary>
    private static bool LightsOn(House h) => Mathf.Clamp(h.P.Channel, 0, 2) switch
    {
        0 => Night,    // Auto — on after dark
        1 => true,
        _ => false
    };

    private static void Refresh(House h)
    {
        var show = LightsOn(h) ? 1 : 0;
        // Acts only on a change, so materials and lamps aren't touched every frame.
        if (h.Shown == show) return;
        h.Shown = show;
        if (h.Bars != null)
            foreach (var r in h.Bars)
                if (r != null) r.sharedMaterial = show == 1 && h.BarOn != null ? h.BarOn : GreenModel.LightOff;
        if (h.Lamps == null) return;
        foreach (var l in h.Lamps) if (l != null) l.enabled = show == 1;
    }

    /// The use key cycles the light mode; the hint also shows how to pick it up.
    public static bool TryUse(Placed p, RaycastHit hit, out string? hint)
    {
        hint = null;
        if (p.State is not House h) return false;
        // Counts from the pot list cached by Update, so it shows 0 until the first scan.
        var n = Count(h);
        var state = "lights " + Modes[Mathf.Clamp(p.Channel, 0, 2)] + (LightsOn(h) ? ", on" : "");
        var stock = n <= 0
            ? "put pots inside to grow faster"
            : $"{n} plant{(n == 1 ? "" : "s")} growing {Boost(h):0}% faster";
        hint = $"Greenhouse: {stock}    [{FybCommon.FortifyApi.UseKey}] Grow {state}    [Hold Right Click] Pick up";
        // The hint is set on every call; the mode changes only on the key press.
        if (!FybCommon.FortifyApi.KeyDown(FybCommon.FortifyApi.UseKey)) return true;
        // Auto → On → Off → Auto. Example: channel 2 gives (2+1)%3 = 0.
        p.Channel = (Mathf.Clamp(p.Channel, 0, 2) + 1) % Modes.Length;
        UpdateRecord(p);
        Refresh(h);
        return true;
    }

    /// % the greenhouse adds: the plain boost with the lamps off, the night boost
    /// with them lit after dark, and the better of the two with them lit by day.
    private static float Boost(House h) =>
        LightsOn(h)
            ? (Night
                ? (GreenCore.NightBoost?.Value ?? 75f)
                : Mathf.Max(GreenCore.Boost?.Value ?? 50f, GreenCore.NightBoost?.Value ?? 75f))
            : (GreenCore.Boost?.Value ?? 50f);

    private static int Count(House h)
    {
        var n = 0;
        // Returns 0 before the first scan.
        if (_pots == null) return 0;
        foreach (var pot in _pots)
        {
            try
            {
                if (pot != null && pot.Plant != null && Inside(h.P.Go, pot.transform.position)) n++;
            }
            catch { }
        }
        return n;
    }

    // every frame: keep the lamps tracking the day; every two seconds, set each
    // pot's growth speed from its own base, boosted if it stands in a greenhouse
    public static void Update()
    {
        foreach (var h in All)
            if (h.P?.Go != null) Refresh(h);

        // Unscaled time, so the pass keeps its pace whatever the time scale.
        if (Time.unscaledTime < _nextBoost) return;
        _nextBoost = Time.unscaledTime + 2f;

        // Scans the scene for pots at most every 10 s. A new pot waits up to that long before it
        // is boosted.
        if (Time.unscaledTime - _potsAt > 10f)
        {
            _potsAt = Time.unscaledTime;
            try { _pots = UnityEngine.Object.FindObjectsOfType<Pot>(); } catch { _pots = null; }
        }
        if (_pots == null) return;

        var boosted = 0;
        foreach (var pot in _pots)
        {
            try
            {
                if (pot == null) continue;
                var id = pot.Pointer;
                // The base is recorded only the first time a pot is seen and never overwritten, so
                // boosts don't compound.
                if (!BaseSpeed.TryGetValue(id, out var baseMul))
                {
                    baseMul = pot.GrowSpeedMultiplier;
                    BaseSpeed[id] = baseMul;
                }
                House? under = null;
                // The first greenhouse holding the pot wins; overlapping greenhouses don't stack.
                foreach (var h in All)
                    if (h.P?.Go != null && Inside(h.P.Go, pot.transform.position)) { under = h; break; }
                // Example: base 1.2 with a 75% boost gives 1.2 × 1.75 = 2.1.
                var want = under != null ? baseMul * (1f + Boost(under) / 100f) : baseMul;
                if (Mathf.Abs(pot.GrowSpeedMultiplier - want) > 0.0001f) pot.GrowSpeedMultiplier = want;
                if (under != null) boosted++;
            }
            catch { }
        }
        // Logs only when the count changes, not every two seconds.
        if (boosted != _boosted)
        {
            _boosted = boosted;
            if (boosted > 0) Kit.Log?.Msg($"Greenhouse: {boosted} pot(s) under glass.");
        }
    }

    private static Pot[]? _pots;
    private static float _potsAt = -100f;
    // each pot's own multiplier before any greenhouse boost, so a pot moved out
    // goes back to it rather than to 1×
    private static readonly Dictionary<IntPtr, float> BaseSpeed = new();
    private static float _nextBoost;
    private static int _boosted;
}
