// Stand-in for the game (KSP), which these machines lack and no registry serves. It holds only the
// members the plug-in calls; the host's side (example/) fills in the bodies, the scaled space and time.
using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
    /// <summary>
    /// Only MainMenu here; the game's Startup has more values.
    /// </summary>
    public enum Startup { MainMenu }

    public readonly Startup startup;
    public readonly bool once;

    public KSPAddon(Startup startup, bool once)
    {
        this.startup = startup;
        this.once = once;
    }
}

public enum ScenarioCreationOptions { AddToAllGames }

[AttributeUsage(AttributeTargets.Class)]
public class KSPScenario : Attribute
{
    public readonly ScenarioCreationOptions options;
    public readonly GameScenes[] scenes;

    public KSPScenario(ScenarioCreationOptions options, params GameScenes[] scenes)
    {
        this.options = options;
        this.scenes = scenes;
    }
}

public enum GameScenes { MAINMENU, SPACECENTER, FLIGHT, TRACKSTATION }

public static class HighLogic
{
    public static GameScenes LoadedScene;
}

public class CelestialBody
{
    public string bodyName;
    public Vector3d position;
}

public static class FlightGlobals
{
    public static readonly List<CelestialBody> Bodies = new List<CelestialBody>();

    public static CelestialBody GetBodyByName(string name) => Bodies.Find(b => b.bodyName == name);
}

public struct Vector3d
{
    public double x, y, z;

    public Vector3d(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public double magnitude => Math.Sqrt(x * x + y * y + z * z);

    public Vector3d normalized => new Vector3d(x / magnitude, y / magnitude, z / magnitude);

    public static double Distance(Vector3d a, Vector3d b) => (a - b).magnitude;

    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);

    public static implicit operator Vector3(Vector3d v) => new Vector3((float)v.x, (float)v.y, (float)v.z);
}

public static class Planetarium
{
    public static double UniversalTime;

    public static double GetUniversalTime() => UniversalTime;
}

public static class TimeWarp
{
    public static float deltaTime;
}

public class ScaledSpace : MonoBehaviour
{
    public static ScaledSpace Instance;
}

public class ScenarioModule : MonoBehaviour
{
    public virtual void OnSave(ConfigNode node)
    {
    }

    public virtual void OnLoad(ConfigNode node)
    {
    }
}

/// <summary>
/// Each name holds one value here, and setting it again replaces it; the game's ConfigNode can hold
/// several values under one name.
/// </summary>
public class ConfigNode
{
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public bool SetValue(string name, string value, bool createIfNotFound)
    {
        if (!createIfNotFound && !values.ContainsKey(name))
        {
            return false;
        }
        values[name] = value;
        return true;
    }

    public bool HasValue(string name) => values.ContainsKey(name);

    public string GetValue(string name) => values.TryGetValue(name, out string value) ? value : null;
}
