// Stand-in for BepInEx's configuration (BepInEx.Configuration): a .cfg file of [Section] / Key = value settings bound by a plugin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly List<ConfigEntryBase> _entries = new();
    // Values read from the file that nothing has bound yet, kept until bound or removed.
    private readonly Dictionary<(string, string), string> _orphans = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (!File.Exists(configPath))
        {
            if (saveOnInit)
                Save();
            return;
        }
        string section = "";
        foreach (string raw in File.ReadAllLines(configPath))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2).Trim();
            else if (!line.StartsWith("#") && eq > 0)
                _orphans[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
    }

    public string ConfigFilePath { get; }

    // Save after every change of a value.
    public bool SaveOnConfigSet { get; set; } = true;

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        ConfigEntryBase existing = _entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);
        if (existing != null)
            return (ConfigEntry<T>)existing;
        _orphans.TryGetValue((section, key), out string stored);
        _orphans.Remove((section, key));
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription, stored);
        _entries.Add(entry);
        return entry;
    }

    public bool Remove(ConfigDefinition key)
    {
        int removed = _entries.RemoveAll(e => e.Definition.Section == key.Section && e.Definition.Key == key.Key);
        return _orphans.Remove((key.Section, key.Key)) || removed > 0;
    }

    // Sections sorted; in each, bound entries in bind order, then kept values sorted by key.
    public void Save()
    {
        var text = new StringBuilder();
        foreach (string section in _entries.Select(e => e.Definition.Section).Concat(_orphans.Keys.Select(k => k.Item1))
                     .Distinct().OrderBy(s => s, StringComparer.Ordinal))
        {
            text.AppendLine($"[{section}]").AppendLine();
            foreach (ConfigEntryBase entry in _entries.Where(e => e.Definition.Section == section))
            {
                string description = entry.Description.Description;
                if (!string.IsNullOrEmpty(description))
                    text.AppendLine("## " + description.Replace("\n", "\n## "));
                text.AppendLine("# Setting type: " + entry.SettingType.Name);
                text.AppendLine("# Default value: " + ConfigEntryBase.Format(entry.DefaultValue));
                if (entry.Description.AcceptableValues != null)
                    text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                else if (entry.SettingType.IsEnum)
                    text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}").AppendLine();
            }
            foreach (var kept in _orphans.Where(o => o.Key.Item1 == section).OrderBy(o => o.Key.Item2, StringComparer.Ordinal))
                text.AppendLine($"{kept.Key.Item2} = {kept.Value}").AppendLine();
        }
        string folder = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnSettingChanged()
    {
        SettingChanged?.Invoke(this, new SettingChangedEventArgs());
        if (SaveOnConfigSet)
            Save();
    }
}

public class ConfigDefinition
{
    public ConfigDefinition(string section, string key) => (Section, Key) = (section, key);

    public string Section { get; }
    public string Key { get; }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
        (Description, AcceptableValues) = (description, acceptableValues);

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

/// <summary>
/// This stub's event arguments carry nothing, unlike BepInEx, whose SettingChangedEventArgs names
/// the changed entry in ChangedSetting.
/// </summary>
public class SettingChangedEventArgs : EventArgs
{
}
