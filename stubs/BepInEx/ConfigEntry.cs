// Stand-in for BepInEx's configuration entries (BepInEx.Configuration): a bound setting and the range its value keeps to.
using System;
using System.Globalization;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    /// <summary>
    /// Unlike BepInEx, this stub has no null checks here. It also makes no check that
    /// AcceptableValues fits the setting type, where BepInEx throws.
    /// </summary>
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue,
        ConfigDescription description) =>
        (ConfigFile, Definition, SettingType, DefaultValue, Description) =
        (configFile, definition, settingType, defaultValue, description ?? new ConfigDescription(""));

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Format(BoxedValue);


    internal static string Format(object value) =>
        value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

    internal static object Parse(string text, Type type)
    {
        if (!type.IsEnum)
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        object value = Enum.Parse(type, text.Trim(), true);
        return Enum.IsDefined(type, value) ? value : throw new FormatException($"'{text}' is not a {type.Name}.");
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue,
        ConfigDescription description, string storedText)
        : base(configFile, definition, typeof(T), defaultValue, description)
    {
        _value = Clamp(defaultValue);
        try
        {
            if (storedText != null)
                _value = Clamp((T)Parse(storedText, typeof(T)));
        }
        catch (Exception)
        {
            // Unreadable text keeps the default.
        }
    }

    // Keeps to the acceptable range; a change raises ConfigFile.SettingChanged and saves when SaveOnConfigSet.
    public T Value
    {
        get => _value;
        set
        {
            value = Clamp(value);
            if (Equals(_value, value))
                return;
            _value = value;
            ConfigFile.OnSettingChanged();
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }

    private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);

    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// Unlike BepInEx, which throws unless minValue is below maxValue, this stub accepts any pair.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue) => (MinValue, MaxValue) = (minValue, maxValue);

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    public override string ToDescriptionString() =>
        $"# Acceptable value range: From {ConfigEntryBase.Format(MinValue)} to {ConfigEntryBase.Format(MaxValue)}";
}
