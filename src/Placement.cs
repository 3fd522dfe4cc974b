using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace WoodKit;

/// Where the game's building, looking and picking up reach the mod: the registered specs, the hooks
/// called for each placed object, and the records that bring placed objects back with the world.
public static class Placement
{
    /// What can be placed: its id and what builds it.
    public sealed class Spec
    {
        public string Id = "";
        public Func<GameObject> Build = null!;
    }

    /// One placed object. State is what a handler keeps on it; Channel is its mode, saved with it.
    public sealed class Placed
    {
        public Spec Spec = null!;
        public GameObject Go = null!;
        public object? State;
        public int Channel;
        internal Record Rec = null!;
    }

    public sealed class Record
    {
        public string Id = "";
        public float X, Y, Z, Yaw;
        public int Channel;
    }

    public delegate bool UseHandler(Placed p, RaycastHit hit, out string? hint);

    public static readonly List<Action<Placed>> Created = new();
    public static readonly List<Action<Placed>> Removed = new();
    /// Asked in turn until one answers true.
    public static readonly List<UseHandler> Users = new();

    private static readonly Dictionary<string, Spec> Specs = new();
    private static List<Record> _records = new();
    // under the game folder's UserData, the loader's folder for mod data
    private static readonly string SaveFile = Path.Combine("UserData", "WoodKit.Placements.json");
    private static readonly JsonSerializerOptions Json = new() { IncludeFields = true };

    public static void Register(Spec spec) => Specs[spec.Id] = spec;

    public static Placed? Place(string id, Vector3 at, float yaw)
    {
        var p = Build(new Record { Id = id, X = at.x, Y = at.y, Z = at.z, Yaw = yaw });
        if (p == null) return null;
        _records.Add(p.Rec);
        Save();
        return p;
    }

    public static bool Use(Placed p, RaycastHit hit, out string? hint)
    {
        foreach (var u in Users)
            if (u(p, hit, out hint)) return true;
        hint = null;
        return false;
    }

    public static void Remove(Placed p)
    {
        foreach (var h in Removed) h(p);
        UnityEngine.Object.Destroy(p.Go);
        _records.Remove(p.Rec);
        Save();
    }

    /// Writes the placed object's channel and place into its record and saves the records.
    public static void UpdateRecord(Placed p)
    {
        var at = p.Go.transform.position;
        (p.Rec.X, p.Rec.Y, p.Rec.Z, p.Rec.Channel) = (at.x, at.y, at.z, p.Channel);
        Save();
    }

    /// Once the world is up: every saved record placed again, with its channel.
    public static void Restore()
    {
        _records = File.Exists(SaveFile) ? JsonSerializer.Deserialize<List<Record>>(File.ReadAllText(SaveFile), Json) ?? new() : new();
        foreach (var r in _records) Build(r);
    }

    private static Placed? Build(Record r)
    {
        if (!Specs.TryGetValue(r.Id, out var spec)) return null;
        var go = spec.Build();
        go.transform.position = new Vector3(r.X, r.Y, r.Z);
        go.transform.localRotation = Quaternion.Euler(new Vector3(0, r.Yaw, 0));
        var p = new Placed { Spec = spec, Go = go, Channel = r.Channel, Rec = r };
        foreach (var h in Created) h(p);
        return p;
    }

    private static void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile)!);
        File.WriteAllText(SaveFile, JsonSerializer.Serialize(_records, Json));
    }
}
