/*
 * Binds and registers the shared Distance From Crosshair entry, with default 8 and range 0 to 128,
 * for count indicators and progress bars, and defines their four slots.
 */
using BepInEx.Configuration;
using RiskOfOptions;

namespace RoR2CustomCrosshair
{
    internal static class IndicatorDistance
    {
        internal const float Default = 8f;
        internal const float Max = 128f;

        internal static ConfigEntry<float> Bind(ConfigFile config, string section)
        {
            return CrosshairConfig.BindFloat(config, section, "Distance From Crosshair", Default, 0f, Max,
                "Gap between the crosshair's configured outer edge and the first indicator in its slot, in pixels at 1920x1080. Further indicators in the same slot stack outward from it.");
        }

        /// <summary>
        /// The slider's bounds reuse the Max constant from Bind.
        /// </summary>
        internal static void Register(ConfigEntry<float> distance)
        {
            CrosshairConfig.AddFloatOption(distance, 0f, Max);
        }
    }

    /// <summary>The mod-defined slots around the crosshair; IndicatorLayer indexes its slots with it.</summary>
    internal enum IndicatorPlacement
    {
        Above,
        Below,
        Left,
        Right
    }
}
