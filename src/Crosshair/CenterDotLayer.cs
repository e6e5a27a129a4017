/*
 * Draws the center dot as a ring mesh with zero inner radius, which makes it a solid disc. Build
 * creates the mesh object under the named layer, and the constructor binds to it by the same
 * names. Apply hides the dot when it is disabled. Otherwise it sets the radius, outline width and
 * colours from the current settings.
 */
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>Draws the center dot.</summary>
    internal sealed class CenterDotLayer
    {
        private const string DotName = "Dot";

        private readonly DotSettings _settings;
        private readonly RingPart _dot;

        /// <summary>
        /// root must already contain the layer and its dot object, as Build creates them.
        /// </summary>
        internal CenterDotLayer(Transform root, string layerName, DotSettings settings)
        {
            _settings = settings;
            _dot = RingPart.Bind(root.Find(layerName), DotName);
        }

        internal static void Build(Transform root, string layerName) =>
            RingPart.Build(CrosshairPrefabFactory.CreateRect(layerName, root), DotName);

        internal bool Enabled => _settings.Enabled.Value;
        internal float Size => _settings.Size.Value;

        internal void Apply(in PixelFrame frame)
        {
            if (!Enabled)
            {
                _dot.Hide();
                return;
            }

            // The radius is half of the configured size after frame conversion. An inner radius of
            // 0 fills the whole disc.
            float radius = frame.CenteredSize(_settings.Size.Value) * 0.5f;
            // An outline that is not visible becomes a zero-width border.
            int border = _settings.Outline.Visible
                ? frame.Width(_settings.Outline.Thickness.Value)
                : 0;

            _dot.Apply(
                in frame,
                inner: 0f,
                outer: radius,
                border,
                _settings.Fill.Value,
                _settings.Outline.Color.Value);
        }
    }
}
