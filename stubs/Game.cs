// Stand-in for the game's own types that the mod reads and drives: a plant pot with its growth speed,
// and the game clock's night, which the host sets.
using System;
using UnityEngine;

namespace Il2CppScheduleOne.ObjectScripts
{
    public class Pot : MonoBehaviour
    {
        public object? Plant;
        public float GrowSpeedMultiplier = 1f;
        public IntPtr Pointer => (IntPtr)GetInstanceID();
    }
}

namespace S1API.GameTime
{
    public static class TimeManager { public static bool IsNight; }
}
