// Stand-in for Risk of Options' options (RiskOfOptions.Options): menu controls bound to config entries, driven by the host as a player would.
using System;
using System.Linq;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using static System.FormattableString;

namespace RiskOfOptions.Options;

public abstract class BaseOption
{
    protected BaseOption(ConfigEntryBase entry) => Entry = entry;

    public ConfigEntryBase Entry { get; }
    public abstract string Kind { get; }
    // One line for the page listing, e.g. "step slider 0.5..64 step 0.5".
    public virtual string Summary => Kind;

    // Sets the entry as a player does in the menu; throws on text this control can't take.
    public abstract void SetFromMenu(string text);
}

public class CheckBoxOption : BaseOption
{
    public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { }

    public override string Kind => "check box";
    public override void SetFromMenu(string text) => ((ConfigEntry<bool>)Entry).Value = bool.Parse(text);
}

public class ChoiceOption : BaseOption
{
    public ChoiceOption(ConfigEntryBase configEntry) : base(configEntry) { }

    public override string Kind => "choice";
    public override string Summary => "choice " + string.Join("|", Enum.GetNames(Entry.SettingType));

    public override void SetFromMenu(string text) => Entry.BoxedValue = Enum.GetNames(Entry.SettingType).Contains(text)
        ? Enum.Parse(Entry.SettingType, text)
        : throw new ArgumentException($"'{text}' is not a {Summary}.");
}

public class StepSliderOption : BaseOption
{
    public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) : base(configEntry) => Config = config;

    public StepSliderConfig Config { get; }
    public override string Kind => "step slider";
    public override string Summary => Invariant($"step slider {Config.min}..{Config.max} step {Config.increment}");

    // Keeps to min..max and snaps to min + a whole number of increments.
    public override void SetFromMenu(string text)
    {
        float v = Math.Min(Math.Max(float.Parse(text, System.Globalization.CultureInfo.InvariantCulture), Config.min), Config.max);
        v = Config.min + (float)Math.Round((v - Config.min) / Config.increment, MidpointRounding.AwayFromZero) * Config.increment;
        ((ConfigEntry<float>)Entry).Value = Math.Min(v, Config.max);
    }
}

public class IntSliderOption : BaseOption
{
    public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config) : base(configEntry) => Config = config;

    public IntSliderConfig Config { get; }
    public override string Kind => "int slider";
    public override string Summary => $"int slider {Config.min}..{Config.max}";

    public override void SetFromMenu(string text) =>
        ((ConfigEntry<int>)Entry).Value = Math.Min(Math.Max(int.Parse(text), Config.min), Config.max);
}
