/*
 * Binds the config entries for three crosshair layers (a four-arm cross, a ring and a center dot)
 * and adds them to the in-game options menu. Each class binds its entries in its constructor. Its
 * Register then adds one menu option per entry, reusing the same lower and upper bounds as the
 * bind calls so slider ranges match config ranges. Every layer nests its own fill ColorSettings
 * and OutlineSettings in the same section. BarsDefaults lets one class serve several cross layers
 * bound under different sections with different defaults.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;

namespace RoR2CustomCrosshair;

/// <summary>A four-arm layer (the cross pieces): own color, length, thickness and gap from center.</summary>
internal sealed class BarsSettings
{
    internal const float MaxLength = 64f;
    internal const float MaxThickness = 20f;

    /// <summary>
    /// Unlike the Max constants, the gap's upper bound comes from the caller's defaults, so it is
    /// kept for Register to reuse as the slider maximum.
    /// </summary>
    private readonly float _gapMax;

    internal readonly ConfigEntry<bool> Enabled;
    internal readonly ConfigEntry<CrosshairMode> Mode;
    internal readonly ConfigEntry<float> Length;
    internal readonly ConfigEntry<float> Thickness;
    internal readonly ConfigEntry<float> Gap;
    internal readonly ColorSettings Fill;
    internal readonly OutlineSettings Outline;

    internal BarsSettings(ConfigFile config, string section, BarsDefaults defaults)
    {
        // Set first because the Gap binding below reads it.
        _gapMax = defaults.GapMax;

        Enabled = config.Bind(section, "Enabled", defaults.Enabled,
            $"Show the {section}.");
        // The mode always defaults to Static; BarsDefaults has no mode field to override it.
        Mode = config.Bind(section, "Mode", CrosshairMode.Static,
            "Static: fixed gap. Dynamic: gap will follow actual weapon spread (not implemented yet; currently same as Static).");
        Length = CrosshairConfig.BindFloat(config, section, "Length",
            defaults.Length, 0.5f, MaxLength,
            "Length of each arm, in pixels at 1920x1080.");
        Thickness = CrosshairConfig.BindFloat(config, section, "Thickness",
            defaults.Thickness, 0.5f, MaxThickness,
            "Thickness of each arm, in pixels at 1920x1080.");
        // Gap alone may reach 0, putting each arm's inner edge at the screen center; its maximum
        // is the per-layer _gapMax.
        Gap = CrosshairConfig.BindFloat(config, section, "Gap",
            defaults.Gap, 0f, _gapMax,
            "Distance from screen center to the inner edge of each arm, in pixels at 1920x1080.");
        // The fill and the outline color are both bound in this section; they differ by the prefix
        // argument, which is empty here and "Outline " inside OutlineSettings.
        Fill = new ColorSettings(config, section, "", defaults.Fill);
        Outline = new OutlineSettings(config, section);
    }

    /// <summary>
    /// Call once after construction; the bounds passed here repeat those of the constructor, so a
    /// change to one must be made in both.
    /// </summary>
    internal void Register()
    {
        ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
        ModSettingsManager.AddOption(new ChoiceOption(Mode));
        CrosshairConfig.AddFloatOption(Length, 0.5f, MaxLength);
        CrosshairConfig.AddFloatOption(Thickness, 0.5f, MaxThickness);
        CrosshairConfig.AddFloatOption(Gap, 0f, _gapMax);
        Fill.Register();
        Outline.Register();
    }
}

/// <summary>A ring around the center: own color, radius, thickness.</summary>
internal sealed class CircleSettings
{
    internal const float MaxRadius = 128f;
    internal const float MaxThickness = 20f;

    internal readonly ConfigEntry<bool> Enabled;
    internal readonly ConfigEntry<CrosshairMode> Mode;
    internal readonly ConfigEntry<float> Radius;
    internal readonly ConfigEntry<float> Thickness;
    internal readonly ColorSettings Fill;
    internal readonly OutlineSettings Outline;

    internal CircleSettings(ConfigFile config, string section)
    {
        Enabled = config.Bind(section, "Enabled", false,
            "Show the circle.");
        Mode = config.Bind(section, "Mode", CrosshairMode.Static,
            "Static: fixed radius. Dynamic: radius will follow actual weapon spread (not implemented yet; currently same as Static).");
        // A radius of 0 is allowed, while thickness keeps a 0.5 minimum.
        Radius = CrosshairConfig.BindFloat(config, section, "Radius",
            16f, 0f, MaxRadius,
            "Distance from screen center to the inner edge of the ring, in pixels at 1920x1080.");
        Thickness = CrosshairConfig.BindFloat(config, section, "Thickness",
            2f, 0.5f, MaxThickness,
            "Ring thickness, in pixels at 1920x1080.");
        // The default fill is opaque white, fixed here rather than taken from a defaults struct.
        Fill = new ColorSettings(config, section, "", new Color32(255, 255, 255, 255));
        Outline = new OutlineSettings(config, section);
    }

    internal void Register()
    {
        ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
        ModSettingsManager.AddOption(new ChoiceOption(Mode));
        CrosshairConfig.AddFloatOption(Radius, 0f, MaxRadius);
        CrosshairConfig.AddFloatOption(Thickness, 0.5f, MaxThickness);
        Fill.Register();
        Outline.Register();
    }
}

/// <summary>A center dot: own color, diameter, outline of its own. No Mode — it has no distance to scale.</summary>
internal sealed class DotSettings
{
    /// <summary>
    /// The dot binds only Enabled, Size and its colors; with no gap or radius there is no Mode
    /// entry, and Register adds no ChoiceOption.
    /// </summary>
    internal const float MaxSize = 20f;

    internal readonly ConfigEntry<bool> Enabled;
    internal readonly ConfigEntry<float> Size;
    internal readonly ColorSettings Fill;
    internal readonly OutlineSettings Outline;

    internal DotSettings(ConfigFile config, string section)
    {
        Enabled = config.Bind(section, "Enabled", false,
            "Show the center dot.");
        Size = CrosshairConfig.BindFloat(config, section, "Size",
            2f, 0.5f, MaxSize,
            "Diameter of the dot, in pixels at 1920x1080.");
        // The default fill is opaque green.
        Fill = new ColorSettings(config, section, "", new Color32(0, 255, 0, 255));
        Outline = new OutlineSettings(config, section);
    }

    internal void Register()
    {
        ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
        CrosshairConfig.AddFloatOption(Size, 0.5f, MaxSize);
        Fill.Register();
        Outline.Register();
    }
}

/// <summary>Static: the configured gap or radius. Dynamic: it follows the weapon's spread.</summary>
internal enum CrosshairMode
{
    Static,
    Dynamic
}

/// <summary>The defaults a bars layer is bound with.</summary>
internal struct BarsDefaults
{
    internal bool Enabled;
    internal float Length;
    internal float Thickness;
    internal float Gap;
    /// <summary>
    /// Upper bound for Gap in both the config binding and the menu slider.
    /// </summary>
    internal float GapMax;
    internal Color32 Fill;
}
