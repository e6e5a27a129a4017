// Stand-in for BepInEx's plugin basics (BepInEx): the plugin attributes, the plugin base class and the paths the host sets.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);

    public string GUID { get; }
    public string Name { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags { HardDependency = 1 }

    // Dependencies are not resolved here: the host loads the one plug-in.
    public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
}

public static class Paths
{
    // Folder of the plugins' .cfg files; set by the host before creating a plugin.
    public static string ConfigPath { get; set; }
}

// Config and Logger are ready before Awake.
public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        Logger = new ManualLogSource(info.Name);
    }

    protected ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
