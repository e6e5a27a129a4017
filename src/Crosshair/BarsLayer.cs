/*
 * Draws a plus-shaped crosshair layer made of four outlined arms. Build creates the objects under
 * a named layer, and the constructor binds to them by the same names. Apply then sizes and colours
 * every arm each time it is called, reading the live settings. All four arms share one gap,
 * length, thickness and colour, and differ only in the direction they extend from the center.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Draws the two plus bar layers (outer and inner).
    ///
    /// Each arm is an outlined <see cref="BorderedRect"/>; all four arms share one set of
    /// values but render as independent objects.
    /// </summary>
    internal sealed class BarsLayer
    {
        /// <summary>
        /// The order of these names is the arm index used in Apply, so reordering them swaps which
        /// rectangle each arm receives.
        /// </summary>
        private static readonly string[] ArmNames = { "Left", "Right", "Top", "Bottom" };

        private readonly BarsSettings _settings;
        // -x, +x, +y, -y
        private readonly BorderedRect[] _arms = new BorderedRect[ArmNames.Length];

        /// <summary>
        /// Binding needs the layer and its four arm children to already exist under root, as Build
        /// creates them, and to carry the same layerName.
        /// </summary>
        internal BarsLayer(Transform root, string layerName, BarsSettings settings)
        {
            _settings = settings;
            Transform layer = root.Find(layerName);

            for (int i = 0; i < _arms.Length; i++)
            {
                _arms[i] = BorderedRect.Bind(layer, ArmNames[i]);
            }
        }

        internal static void Build(Transform root, string layerName)
        {
            Transform layer = CrosshairPrefabFactory.CreateRect(layerName, root);

            // Every border first, then every fill, so the borders always sit behind
            // all fills of the layer.
            foreach (string name in ArmNames)
            {
                BorderedRect.BuildBorder(layer, name);
            }
            foreach (string name in ArmNames)
            {
                BorderedRect.BuildFill(layer, name);
            }
        }

        /// <summary>
        /// Both properties read the configuration on every access, so they always reflect the
        /// current settings.
        /// </summary>
        internal bool Enabled => _settings.Enabled.Value;
        internal float Thickness => _settings.Thickness.Value;

        internal void Apply(in PixelFrame frame, float dynamicOffset)
        {
            // When disabled, every arm is hidden and no geometry is computed.
            if (!Enabled)
            {
                for (int i = 0; i < _arms.Length; i++)
                {
                    _arms[i].Hide();
                }

                return;
            }

            // The dynamic offset only moves the arms in Dynamic mode; in any other mode the arms
            // stay at the configured gap.
            float offset = _settings.Mode.Value == CrosshairMode.Dynamic ? dynamicOffset : 0f;

            float halfThickness = frame.CenteredSize(_settings.Thickness.Value) * 0.5f;
            // The arms start at the inner distance from the center and stop at the outer one. For
            // example, an inner of 10 with a length width of 6 gives an outer of 16, so the left
            // arm spans x from -16 to -10.
            float inner = frame.EdgeDistance(_settings.Gap.Value, offset);
            float outer = inner + frame.Width(_settings.Length.Value);

            Color fill = _settings.Fill.Value;
            Color borderColor = _settings.Outline.Color.Value;

            // A hidden outline is passed as zero border width rather than skipped, so every arm
            // goes through the same Apply call.
            int border = _settings.Outline.Visible
                ? frame.Width(_settings.Outline.Thickness.Value)
                : 0;

            // The four rectangles are mirror images: each runs from inner to outer along its own
            // axis and from -halfThickness to +halfThickness across it.
            _arms[0].Apply(in frame, new Vector4(-outer, -halfThickness, -inner, halfThickness), fill, border, borderColor);
            _arms[1].Apply(in frame, new Vector4(inner, -halfThickness, outer, halfThickness), fill, border, borderColor);
            _arms[2].Apply(in frame, new Vector4(-halfThickness, inner, halfThickness, outer), fill, border, borderColor);
            _arms[3].Apply(in frame, new Vector4(-halfThickness, -outer, halfThickness, -inner), fill, border, borderColor);
        }
    }
}
