/*
 * Declares the count-indicator configuration under one config section and exposes it in the
 * in-game options menu. The constructor binds every entry: plain choices through config.Bind,
 * floats through CrosshairConfig.BindFloat with a default and a range, and the fill color and
 * outline through their own settings groups. Register reads those fields, so it must run after
 * construction, and it adds the same entries as RiskOfOptions controls. The Max constants feed
 * both the bound range and the slider range. The enums at the end are the values offered by the
 * Mode, Layout and Number Format entries.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Settings for ammo / stock count indicators. One indicator occupies a mod-defined side of the
    /// crosshair; several indicators on a side stack automatically.
    /// </summary>
    internal sealed class CountIndicatorSettings
    {
        /// <summary>
        /// Upper bounds in pixels at 1920x1080, each used by one BindFloat call in the constructor
        /// and again by the matching AddFloatOption call in Register.
        /// </summary>
        internal const float MaxDotSize = 30f;
        internal const float MaxBarLength = 60f;
        internal const float MaxBarThickness = 30f;
        internal const float MaxSpacing = 40f;
        internal const float MaxFontSize = 64f;

        internal readonly ConfigEntry<bool> Enabled;
        internal readonly ConfigEntry<CountDisplayMode> Mode;
        internal readonly ConfigEntry<IndicatorPlacement> Placement;
        internal readonly ConfigEntry<float> Distance;
        internal readonly ConfigEntry<CountLayout> Layout;
        internal readonly ConfigEntry<float> Spacing;
        internal readonly ConfigEntry<float> DotSize;
        internal readonly ConfigEntry<BarOrientation> BarShape;
        internal readonly ConfigEntry<float> BarLength;
        internal readonly ConfigEntry<float> BarThickness;
        internal readonly ConfigEntry<CountNumberFormat> NumberFormat;
        internal readonly ConfigEntry<float> FontSize;
        internal readonly ColorSettings Fill;
        internal readonly OutlineSettings Outline;

        internal CountIndicatorSettings(ConfigFile config, string section)
        {
            Enabled = config.Bind(section, "Enabled", true,
                "Show ammo / stock count indicators (e.g. MUL-T Scrap Launcher stock).");
            Mode = config.Bind(section, "Mode", CountDisplayMode.Dots, "Dots, a number, or one bar per available count.");
            Placement = config.Bind(section, "Placement", IndicatorPlacement.Below,
                "Mod-defined slot around the crosshair. Several indicators on one side stack automatically.");
            // Distance is bound through IndicatorDistance, so count indicators and progress bars
            // share its key name, default and range.
            Distance = IndicatorDistance.Bind(config, section);
            Layout = config.Bind(section, "Layout", CountLayout.Horizontal,
                "Dots/Bars: a horizontal row or a vertical column.");
            // Spacing may go down to 0, so elements can touch, while the size entries below start
            // at 1 pixel.
            Spacing = CrosshairConfig.BindFloat(config, section, "Spacing", 3f, 0f, MaxSpacing,
                "Dots/Bars: gap between elements, in pixels at 1920x1080.");
            DotSize = CrosshairConfig.BindFloat(config, section, "Dot Size", 4f, 1f, MaxDotSize,
                "Dots: diameter, in pixels at 1920x1080.");
            BarShape = config.Bind(section, "Bar Shape", BarOrientation.Vertical,
                "Bars: each element is a vertical or horizontal bar.");
            BarLength = CrosshairConfig.BindFloat(config, section, "Bar Length", 8f, 1f, MaxBarLength,
                "Bars: element length along its shape, in pixels at 1920x1080.");
            BarThickness = CrosshairConfig.BindFloat(config, section, "Bar Thickness", 3f, 1f, MaxBarThickness,
                "Bars: element thickness across its shape, in pixels at 1920x1080.");

            NumberFormat = config.Bind(section, "Number Format", CountNumberFormat.CurrentOnly,
                "Number: current count, or current / maximum.");
            FontSize = CrosshairConfig.BindFloat(config, section, "Font Size", 14f, 6f, MaxFontSize,
                "Number: text size, in pixels at 1920x1080.");
            // Passes an empty prefix; ProgressBarSettings, which has three color groups in one
            // section, gives each of its groups a different prefix.
            Fill = new ColorSettings(config, section, "", new Color32(255, 255, 255, 255));
            Outline = new OutlineSettings(config, section);
        }

        /// <summary>
        /// The minimums passed here repeat the ones given to BindFloat in the constructor, so a
        /// change to one range has to be made in both places.
        /// </summary>
        internal void Register()
        {
            ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
            ModSettingsManager.AddOption(new ChoiceOption(Mode));
            ModSettingsManager.AddOption(new ChoiceOption(Placement));
            IndicatorDistance.Register(Distance);
            ModSettingsManager.AddOption(new ChoiceOption(Layout));
            CrosshairConfig.AddFloatOption(Spacing, 0f, MaxSpacing);
            CrosshairConfig.AddFloatOption(DotSize, 1f, MaxDotSize);
            ModSettingsManager.AddOption(new ChoiceOption(BarShape));
            CrosshairConfig.AddFloatOption(BarLength, 1f, MaxBarLength);
            CrosshairConfig.AddFloatOption(BarThickness, 1f, MaxBarThickness);
            ModSettingsManager.AddOption(new ChoiceOption(NumberFormat));
            CrosshairConfig.AddFloatOption(FontSize, 6f, MaxFontSize);
            Fill.Register();
            Outline.Register();
        }
    }

    /// <summary>
    /// Per the entry descriptions, Dots and Bars draw one element per count and use Layout and
    /// Spacing, while Number draws text and uses Number Format and Font Size.
    /// </summary>
    internal enum CountDisplayMode
    {
        Dots,
        Number,
        Bars
    }

    internal enum CountLayout
    {
        Horizontal,
        Vertical
    }

    internal enum CountNumberFormat
    {
        CurrentOnly,
        CurrentOfMaximum
    }
}
