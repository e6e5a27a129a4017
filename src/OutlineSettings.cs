/*
 * Binds a layer's outline switch, thickness and color in the owning layer's section and adds them
 * to the options menu. The "Outline " key prefix keeps them apart from the layer's own Enabled and
 * fill color keys.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using UnityEngine;

namespace RoR2CustomCrosshair;

/// <summary>
/// A drawable layer's outline: its own switch, thickness and color.
/// </summary>
internal sealed class OutlineSettings
{
    internal const float MaxThickness = 10f;

    internal readonly ConfigEntry<bool> Enabled;
    internal readonly ConfigEntry<float> Thickness;
    internal readonly ColorSettings Color;

    internal OutlineSettings(ConfigFile config, string section)
    {
        Enabled = config.Bind(section, "Outline Enabled", true,
            "Draw a border around this layer.");
        // A 0 minimum lets the width alone switch the outline off, since Visible treats widths up
        // to 0.001 as off.
        Thickness = CrosshairConfig.BindFloat(config, section, "Outline Thickness",
            1f, 0f, MaxThickness,
            "Border width on each side, in pixels at 1920x1080.");
        Color = new ColorSettings(config, section, "Outline ", new Color32(0, 0, 0, 255));
    }

    /// <summary>Drawn only when both the switch and the width are on.</summary>
    internal bool Visible => Enabled.Value && Thickness.Value > 0.001f;

    internal void Register()
    {
        ModSettingsManager.AddOption(new CheckBoxOption(Enabled));
        CrosshairConfig.AddFloatOption(Thickness, 0f, MaxThickness);
        Color.Register();
    }
}
