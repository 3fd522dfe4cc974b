// Plays the host's part: the loader's start, frame and scene calls, and the game's pots, clock,
// night and use key. All that is printed is worked out by the mod.
using System;
using System.IO;
using FybCommon;
using GreenhouseMod;
using Il2CppScheduleOne.ObjectScripts;
using S1API.GameTime;
using UnityEngine;
using WoodKit;

// a fresh game folder, so no earlier run's placements come back
Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("greenhouse").FullName);
var mod = new GreenCore();
mod.OnInitializeMelon();
mod.OnSceneWasInitialized(1, "Main");

var house = Placement.Place("gh_greenhouse", new Vector3(10, 0, 5), 90f)!;
var inside = Pot("inside", new Vector3(10, 0.5f, 6));
var outside = Pot("outside", new Vector3(20, 0, 5));
Frames(3);
TimeManager.IsNight = true;
Frames(3);

Input.Pressed = FortifyApi.UseKey;
Placement.Use(house, default, out var hint);
Input.Pressed = KeyCode.None;
Console.WriteLine(hint);
Frames(3);
Speeds();
Console.WriteLine($"sheltered inside: {FortifyApi.Sheltered(new Vector3(10, 1, 5))}");

Placement.Remove(house);
Frames(1);
Console.WriteLine("picked up");
Speeds();

Pot Pot(string name, Vector3 at)
{
    var pot = new GameObject(name).AddComponent<Pot>();
    pot.transform.position = at;
    pot.Plant = "plant";
    return pot;
}

void Frames(int n)
{
    for (var i = 0; i < n; i++)
    {
        Time.unscaledTime += 1f;
        mod.OnUpdate();
    }
}

void Speeds() => Console.WriteLine($"pot inside grows x{inside.GrowSpeedMultiplier:0.00}, pot outside x{outside.GrowSpeedMultiplier:0.00}");
