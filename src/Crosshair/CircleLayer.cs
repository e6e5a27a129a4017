/*
 * Draws a single ring around the center, through one RingPart bound to a named layer that Build
 * creates. On each Apply the ring is hidden if it is disabled. Otherwise its inner edge sits at
 * the configured radius, pushed out by the dynamic offset in Dynamic mode. The outer edge adds the
 * thickness, and the outline width and colours come from the current settings.
 */
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>Draws the expanding circle layer; its ring is a <see cref="RingPart"/> mesh.</summary>
    internal sealed class CircleLayer
    {
        private const string RingName = "Ring";

        private readonly CircleSettings _settings;
        private readonly RingPart _ring;

        internal CircleLayer(Transform root, string layerName, CircleSettings settings)
        {
            _settings = settings;
            // The layer and ring object must already exist under root with these names.
            _ring = RingPart.Bind(root.Find(layerName), RingName);
        }

        internal static void Build(Transform root, string layerName) =>
            RingPart.Build(CrosshairPrefabFactory.CreateRect(layerName, root), RingName);

        internal void Apply(in PixelFrame frame, float dynamicOffset)
        {
            if (!_settings.Enabled.Value)
            {
                _ring.Hide();
                return;
            }

            // In any mode other than Dynamic, the ring ignores the offset and stays at its
            // configured radius.
            float offset = _settings.Mode.Value == CrosshairMode.Dynamic ? dynamicOffset : 0f;
            float inner = frame.EdgeDistance(_settings.Radius.Value, offset);
            // The thickness grows outward from the inner edge. For example, an inner of 20 with a
            // thickness width of 3 draws the fill from 20 to 23.
            float outer = inner + frame.Width(_settings.Thickness.Value);

            int border = _settings.Outline.Visible
                ? frame.Width(_settings.Outline.Thickness.Value)
                : 0;

            _ring.Apply(
                in frame,
                inner,
                outer,
                border,
                _settings.Fill.Value,
                _settings.Outline.Color.Value);
        }
    }
}
