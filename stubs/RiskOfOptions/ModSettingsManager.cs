// Stand-in for Risk of Options' registry (RiskOfOptions): each mod's settings page (description, icon, options), kept for the host to read.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions;

public static class ModSettingsManager
{
    private static readonly Dictionary<string, ModPage> _mods = new();

    // Registered pages by mod GUID.
    public static IReadOnlyDictionary<string, ModPage> Mods => _mods;

    // For a host or test that loads the mod again.
    public static void Reset() => _mods.Clear();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetModDescription(string description) => PageOf(Assembly.GetCallingAssembly()).Description = description;

    public static void SetModIcon(Sprite icon, string modGuid, string modName) => Page(modGuid, modName).Icon = icon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddOption(BaseOption option) => PageOf(Assembly.GetCallingAssembly()).Options.Add(option);

    // The calling mod is the [BepInPlugin] type in the calling assembly.
    private static ModPage PageOf(Assembly assembly)
    {
        BepInPlugin plugin = assembly.GetTypes().Select(t => t.GetCustomAttribute<BepInPlugin>()).First(a => a != null);
        return Page(plugin.GUID, plugin.Name);
    }

    private static ModPage Page(string guid, string name) =>
        _mods.TryGetValue(guid, out ModPage page) ? page : _mods[guid] = new ModPage { Name = name };
}

public sealed class ModPage
{
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Sprite Icon { get; internal set; }
    public List<BaseOption> Options { get; } = new();
}
