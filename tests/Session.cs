using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using RoR2;
using RoR2CustomCrosshair.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoR2CustomCrosshair.Tests;

/// <summary>The plug-in loaded as the example hosts it, in a fresh config folder, with its log captured.</summary>
internal sealed class Session : IDisposable
{
    /// <summary>
    /// A fresh folder per session, so no settings file carries over between tests.
    /// </summary>
    internal readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "rcc-" + Guid.NewGuid().ToString("N"));
    internal readonly List<string> Log = new List<string>();
    internal readonly Host Host;

    internal Session(string configText = null, int width = 1920, int height = 1080)
    {
        // Resolution, config file and log hook are all set before Host, so the plug-in sees them
        // from its first line of loading.
        Screen.SetResolution(width, height, true);
        Directory.CreateDirectory(ConfigDir);
        if (configText != null)
            File.WriteAllText(ConfigPath, configText);
        ManualLogSource.LineWritten += Log.Add;
        Host = new Host(ConfigDir);
    }

    internal string ConfigPath => Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg");
    /// <summary>
    /// The implicit bool test treats a destroyed crosshair as absent, so it reads "none".
    /// </summary>
    internal string Crosshair => Host.Crosshair ? Host.Crosshair.name : "none";
    internal IndicatorFrame Indicators => Host.Hud.GetComponent<HudCrosshairDriver>().GetIndicators();

    /// <summary>Spawns the survivor, runs the setup, then steps frames.</summary>
    internal CharacterBody Play(string bodyName, Action<Host> setup = null, int frames = 2)
    {
        CharacterBody body = Host.Spawn(bodyName);
        setup?.Invoke(Host);
        Host.Step(frames);
        return body;
    }

    /// <summary>The described line of the graphic at this path under the crosshair, or null.</summary>
    internal string Line(string path) => Host.DescribeCrosshair().FirstOrDefault(l => l.StartsWith("  " + path + " "))?.Substring(path.Length + 3);

    public void Dispose()
    {
        // Quit runs before unhooking the log, so unload lines are still captured. The folder is
        // deleted last.
        Host.Quit();
        ManualLogSource.LineWritten -= Log.Add;
        Directory.Delete(ConfigDir, true);
    }

    /// <summary>The crosshair picked for a survivor after the given setup, in a session of its own.</summary>
    internal static string Pick(string bodyName, Action<Host> setup = null)
    {
        // Each pick gets its own session, so the setup's settings do not reach the next pick.
        using var session = new Session();
        session.Play(bodyName, setup);
        return session.Crosshair;
    }
}
