// Stand-in for the API of the base mod that owns the rain, the key bindings and the shared
// materials: materials made once per name, rain shelters kept by key, and the use key.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FybCommon
{
    public static class FortifyApi
    {
        private static readonly Dictionary<string, Material> Mats = new();
        private static readonly Dictionary<string, Func<Vector3, bool>> Shelters = new();

        public static KeyCode UseKey => KeyCode.E;
        public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);

        public static Material Mat(string name, Color colour, float metallic, float smoothness)
        {
            if (Mats.TryGetValue(name, out var m)) return m;
            m = new Material { name = name, color = colour };
            m.SetFloat("_Metallic", metallic);
            m.SetFloat("_Smoothness", smoothness);
            return Mats[name] = m;
        }

        public static void AddShelter(string key, Func<Vector3, bool> covers) => Shelters[key] = covers;
        public static void RemoveShelter(string key) => Shelters.Remove(key);
        // what the rain asks: is this point under any shelter
        public static bool Sheltered(Vector3 point) => Shelters.Values.Any(covers => covers(point));
    }
}
