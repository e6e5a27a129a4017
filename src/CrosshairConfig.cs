using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    internal static class CrosshairConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static BarsSettings InnerBars;
        internal static BarsSettings OuterBars;
        internal static CircleSettings Circle;
        internal static DotSettings CenterDot;
        internal static ProgressBarSettings ProgressBar;
        internal static CountIndicatorSettings CountIndicator;

        /// <summary>Increments when any setting changes.</summary>
        internal static int Revision { get; private set; }

        /// <summary>Binds every setting and migrates the old layout.</summary>
        internal static void Bind(ConfigFile config)
        {
            bool previousAutoSave = config.SaveOnConfigSet;
            config.SaveOnConfigSet = false;

            Enabled = config.Bind("General", "Enabled", true,
                "Replace the ordinary crosshair of your own survivor with the custom crosshair.");
            InnerBars = new BarsSettings(config, "Inner Bars", new BarsDefaults
            {
                Enabled = true, Length = 8f, Thickness = 2f, Gap = 4f, GapMax = 64f,
                Fill = new Color32(0, 255, 0, 255)
            });
            OuterBars = new BarsSettings(config, "Outer Bars", new BarsDefaults
            {
                Enabled = false, Length = 10f, Thickness = 2f, Gap = 14f, GapMax = 128f,
                Fill = new Color32(255, 255, 255, 255)
            });
            Circle = new CircleSettings(config, "Circle");
            CenterDot = new DotSettings(config, "Center Dot");
            ProgressBar = new ProgressBarSettings(config, "Progress Bar");
            CountIndicator = new CountIndicatorSettings(config, "Count Indicator");
            MigrateFromVersion1(config);

            config.Save();
            config.SaveOnConfigSet = previousAutoSave;

            config.SettingChanged += (_, _) => Revision++;
        }

        internal static void RegisterRiskOfOptions()
        {
            ModSettingsManager.SetModDescription(
                "Procedural crosshair with Inner Bars, Outer Bars, Circle and Center Dot layers. " +
                "Sizes are pixels at 1920x1080 and scale with resolution.");

            Sprite icon = ModIcon.Load();
            if (icon != null)
            {
                ModSettingsManager.SetModIcon(icon, Plugin.PluginGuid, Plugin.PluginName);
            }

            ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
            InnerBars.Register();
            OuterBars.Register();
            Circle.Register();
            CenterDot.Register();
            ProgressBar.Register();
            CountIndicator.Register();
        }

        /// <summary>Version 1 put everything under "Crosshair", "Crosshair Color", "Outline" and "Outline Color"; version 2 reassigns them to Inner Bars.</summary>
        private static void MigrateFromVersion1(ConfigFile config)
        {
            ConfigEntry<int> marker = config.Bind("Internal", "Config Version", 0, "Settings layout version, used for migration. Do not edit.");
            if (marker.Value >= CurrentConfigVersion)
            {
                return;
            }

            BarsSettings bars = InnerBars;
            Move(config, "Crosshair", "Length", bars.Length);
            Move(config, "Crosshair", "Thickness", bars.Thickness);
            Move(config, "Crosshair", "Gap", bars.Gap);
            Move(config, "Crosshair Color", "Opacity", bars.Fill.Opacity);
            Move(config, "Crosshair Color", "R", bars.Fill.Red);
            Move(config, "Crosshair Color", "G", bars.Fill.Green);
            Move(config, "Crosshair Color", "B", bars.Fill.Blue);
            Move(config, "Outline", "Enabled", bars.Outline.Enabled);
            Move(config, "Outline", "Thickness", bars.Outline.Thickness);
            Move(config, "Outline Color", "Opacity", bars.Outline.Color.Opacity);
            Move(config, "Outline Color", "R", bars.Outline.Color.Red);
            Move(config, "Outline Color", "G", bars.Outline.Color.Green);
            Move(config, "Outline Color", "B", bars.Outline.Color.Blue);

            marker.Value = CurrentConfigVersion;
            Plugin.Log.LogInfo("Migrated crosshair settings to the layered layout (old values now under 'Inner Bars').");
        }

        private static void Move<T>(ConfigFile config, string oldSection, string oldKey, ConfigEntry<T> target)
        {
            ConfigEntry<T> old = config.Bind(oldSection, oldKey, (T)target.DefaultValue);
            target.Value = old.Value;
            config.Remove(old.Definition);
        }

        internal static ConfigEntry<float> BindFloat(ConfigFile config, string section, string key,
            float defaultValue, float min, float max, string description)
        {
            return config.Bind(section, key, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
        }

        internal static ConfigEntry<int> BindByte(ConfigFile config, string section, string key, int defaultValue)
        {
            return config.Bind(section, key, defaultValue,
                new ConfigDescription($"{key} value from 0 to 255.", new AcceptableValueRange<int>(0, 255)));
        }

        internal static void AddFloatOption(ConfigEntry<float> entry, float min, float max)
        {
            ModSettingsManager.AddOption(new StepSliderOption(entry,
                new StepSliderConfig { min = min, max = max, increment = SliderStep, FormatString = "{0:0.0}" }));
        }

        internal static void AddByteOption(ConfigEntry<int> entry)
        {
            ModSettingsManager.AddOption(new IntSliderOption(entry, new IntSliderConfig { min = 0, max = 255 }));
        }

        /// <summary>Settings layout version, used for migration.</summary>
        private const int CurrentConfigVersion = 2;

        private const float SliderStep = 0.5f;
    }

    /// <summary>Red, Green, Blue and Opacity bytes with their Risk of Options sliders.</summary>
    internal sealed class ColorSettings
    {
        internal readonly ConfigEntry<int> Red;
        internal readonly ConfigEntry<int> Green;
        internal readonly ConfigEntry<int> Blue;
        internal readonly ConfigEntry<int> Opacity;

        internal ColorSettings(ConfigFile config, string section, string keyPrefix, Color32 defaults)
        {
            Red = CrosshairConfig.BindByte(config, section, keyPrefix + "R", defaults.r);
            Green = CrosshairConfig.BindByte(config, section, keyPrefix + "G", defaults.g);
            Blue = CrosshairConfig.BindByte(config, section, keyPrefix + "B", defaults.b);
            Opacity = CrosshairConfig.BindByte(config, section, keyPrefix + "Opacity", defaults.a);
        }

        internal Color Value => new Color(Red.Value / 255f, Green.Value / 255f, Blue.Value / 255f, Opacity.Value / 255f);

        internal void Register()
        {
            CrosshairConfig.AddByteOption(Red);
            CrosshairConfig.AddByteOption(Green);
            CrosshairConfig.AddByteOption(Blue);
            CrosshairConfig.AddByteOption(Opacity);
        }
    }
}
