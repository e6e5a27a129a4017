/*
 * Declares the progress-bar configuration under one config section and exposes it in the options
 * menu. The constructor binds each entry, with distance, length and thickness ranged through
 * BindFloat, and keeps the three colors and the outline in their own settings groups. Register
 * reads those fields, so it must run afterward, and it adds the same entries as RiskOfOptions
 * controls with matching slider bounds. Per their descriptions, Fill From and Show Empty
 * Background apply only in Dynamic mode. The enums at the end supply the choice values;
 * BarOrientation is also used by CountIndicatorSettings.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Settings for progress / charge / readiness bars. Each bar answers two questions: which
    /// mod-defined slot around the crosshair, and what its length, thickness, colors, background and
    /// outline look like.
    /// </summary>
    internal sealed class ProgressBarSettings
    {
        // Upper bounds of the length/thickness sliders (pixels at the 1920x1080 reference).
        internal const float MaxLength = 200f;
        internal const float MaxThickness = 40f;

        internal readonly ConfigEntry<bool> Enabled;
        internal readonly ConfigEntry<ProgressBarMode> Mode;
        internal readonly ConfigEntry<BarOrientation> Orientation;
        internal readonly ConfigEntry<FillFrom> FillFrom;
        internal readonly ConfigEntry<IndicatorPlacement> Placement;
        internal readonly ConfigEntry<float> Distance;
        internal readonly ConfigEntry<float> Length;
        internal readonly ConfigEntry<float> Thickness;
        internal readonly ColorSettings NotReady;
        internal readonly ColorSettings Ready;
        internal readonly ConfigEntry<bool> ShowBackground;
        internal readonly ColorSettings Background;
        internal readonly OutlineSettings Outline;

        internal ProgressBarSettings(ConfigFile config, string section)
        {
            Enabled = config.Bind(section, "Enabled", true,
                "Show progress / charge / readiness bars (e.g. MUL-T Rebar Puncher readiness).");
            Mode = config.Bind(section, "Mode", ProgressBarMode.Dynamic,
                "Static: the whole bar is Not Ready color until ready, then Ready color. " +
                "Dynamic: the bar fills with progress, then turns Ready color.");
            Orientation = config.Bind(section, "Orientation", BarOrientation.Vertical,
                "Horizontal or vertical bar.");
            // The FillFrom field shares its name with the FillFrom enum, so inside this class the
            // enum's default value has to be written fully qualified.
            FillFrom = config.Bind(section, "Fill From", RoR2CustomCrosshair.FillFrom.LeftOrBottom,
                "Dynamic fill start: left (horizontal) / bottom (vertical), or the opposite end.");
            Placement = config.Bind(section, "Placement", IndicatorPlacement.Right,
                "Mod-defined slot around the crosshair. Several indicators on one side stack automatically.");
            Distance = IndicatorDistance.Bind(config, section);
            // Length starts at 4 and thickness at 1. Register passes the same minimums, so a
            // change to either range has to be made in both places.
            Length = CrosshairConfig.BindFloat(config, section, "Length", 24f, 4f, MaxLength,
                "Bar length along its orientation, in pixels at 1920x1080.");
            Thickness = CrosshairConfig.BindFloat(config, section, "Thickness", 4f, 1f, MaxThickness,
                "Bar thickness across its orientation, in pixels at 1920x1080.");

            // Each of the three color groups in this one section gets a different prefix.
            NotReady = new ColorSettings(config, section, "Not Ready ", new Color32(255, 140, 0, 255));
            Ready = new ColorSettings(config, section, "Ready ", new Color32(60, 220, 60, 255));

            ShowBackground = config.Bind(section, "Show Empty Background", true,
                "Dynamic mode: draw the unfilled part of the bar.");
            // The default background is black with partial alpha, so the unfilled part of the bar
            // stays see-through.
            Background = new ColorSettings(config, section, "Background ", new Color32(0, 0, 0, 120));
            Outline = new OutlineSettings(config, section);
        }

        internal void Register()
        {
            ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
            ModSettingsManager.AddOption(new ChoiceOption(Mode));
            ModSettingsManager.AddOption(new ChoiceOption(Orientation));
            ModSettingsManager.AddOption(new ChoiceOption(FillFrom));
            ModSettingsManager.AddOption(new ChoiceOption(Placement));
            IndicatorDistance.Register(Distance);
            CrosshairConfig.AddFloatOption(Length, 4f, MaxLength);
            CrosshairConfig.AddFloatOption(Thickness, 1f, MaxThickness);
            NotReady.Register();
            Ready.Register();
            ModSettingsManager.AddOption(new CheckBoxOption(ShowBackground));
            Background.Register();
            Outline.Register();
        }
    }

    internal enum ProgressBarMode
    {
        Static,
        Dynamic
    }

    /// <summary>
    /// Shared with CountIndicatorSettings, where it sets the shape of each bar element.
    /// </summary>
    internal enum BarOrientation
    {
        Horizontal,
        Vertical
    }

    internal enum FillFrom
    {
        LeftOrBottom,
        RightOrTop
    }
}
