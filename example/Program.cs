/*
 * Runs the plug-in once from the command line. It parses the options, sets the screen and any
 * state configuration, and creates a Host. It then either prints the Risk of Options page, or
 * spawns a survivor, applies skills, states and body flags, steps frames with the --set options
 * applied halfway, and prints the crosshair before quitting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RoR2CustomCrosshair.Example;

/// <summary>
/// dotnet run --project example -- [options]: loads the plug-in as BepInEx would, plays a survivor as the game
/// would, steps frames, prints the crosshair the HUD shows (or the Risk of Options page), then quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var options = new Dictionary<string, List<string>>();
        for (int i = 0; i < args.Length; i++)
        {
            // A name takes the next argument as its value unless it is last, the next one starts
            // with "--", or it is --sprint, --dead or --options, which store "". Repeated names
            // collect every value, and One keeps the last: "--fov 70 --fov 90" gives 90.
            bool flag = i + 1 >= args.Length || args[i + 1].StartsWith("--") || args[i] is "--sprint" or "--dead" or "--options";
            if (!options.TryGetValue(args[i], out List<string> values))
                options[args[i]] = values = new List<string>();
            values.Add(flag ? "" : args[++i]);
        }
        string One(string name, string fallback) => options.TryGetValue(name, out List<string> v) ? v.Last() : fallback;
        IEnumerable<string> All(string name) => options.TryGetValue(name, out List<string> v) ? v : Enumerable.Empty<string>();
        float Number(string name, string fallback) => float.Parse(One(name, fallback), CultureInfo.InvariantCulture);

        string[] screen = One("--screen", "1920x1080").Split('x');
        Screen.SetResolution(int.Parse(screen[0]), int.Parse(screen[1]), true);
        foreach (string spec in All("--configure"))
            Host.Configure(spec);

        var host = new Host(Path.GetFullPath(One("--config-dir", Path.Combine("BepInEx", "config"))));
        if (options.ContainsKey("--options"))
        {
            foreach (string line in host.DescribePage())
                Console.WriteLine(line);
            host.Quit();
            return 0;
        }

        host.Spawn(One("--body", "CommandoBody"));
        host.Rig.sceneCam.fieldOfView = Number("--fov", "60");
        // Skills are applied before states, so a power-mode state can find a Primary2 skill made
        // by --skill.
        foreach (string spec in All("--skill"))
            host.Skill(spec);
        foreach (string spec in All("--state"))
            host.State(spec);
        host.Body.isSprinting = options.ContainsKey("--sprint");
        host.Body.spreadBloomAngle = Number("--bloom", "0");
        if (options.ContainsKey("--lend"))
            host.Lend(One("--lend", null));
        if (options.ContainsKey("--dead"))
            host.Body.healthComponent.health = 0f;

        int frames = (int)Number("--frames", "10");
        float deltaTime = Number("--dt", (1f / 60f).ToString(CultureInfo.InvariantCulture));
        // With --frames 10 the settings change after 5 frames and 5 more follow; with 7 it is 3,
        // then 4, so the two halves add up to the requested count.
        host.Step(frames / 2, deltaTime);
        foreach (string spec in All("--set"))
            host.Set(spec);
        host.Step(frames - frames / 2, deltaTime);

        foreach (string line in host.DescribeCrosshair())
            Console.WriteLine(line);
        host.Quit();
        return 0;
    }
}
