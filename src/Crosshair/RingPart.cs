using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// One mesh-drawn ring (circle) — the circle layer's ring and the center dot.
    ///
    /// The shape is a segmented mesh with one pixel of feathering, so neither the ring
    /// nor the dot needs a mask texture. The outline is the same shape outset by its width.
    /// </summary>
    internal sealed class RingPart
    {
        /// <summary>
        /// Segment count aims for about 1.5 pixels of circumference per segment, clamped to 24–512.
        /// For example, outer 10 with border 1 gives ceil(2π·11/1.5) = 47 segments.
        /// </summary>
        private const float SegmentPixels = 1.5f;
        private const int MinSegments = 24;
        private const int MaxSegments = 512;

        private readonly RingMesh _mesh;
        private readonly Image _image;

        private RingPart(Transform layer, string name)
        {
            // Requires the child that Build created; binding before Build fails.
            _mesh = layer.Find(name).GetComponent<RingMesh>();
            _image = _mesh.Image;
        }

        internal static RingPart Bind(Transform layer, string name) => new RingPart(layer, name);

        internal static void Build(Transform layer, string name)
        {
            // The image starts disabled so it draws nothing until its mesh is assigned.
            CrosshairPrefabFactory.CreateImage(name, layer);
            layer.Find(name).gameObject.AddComponent<RingMesh>();
        }

        internal void Apply(
            in PixelFrame frame,
            float inner,
            float outer,
            int border,
            Color fill,
            Color borderColor,
            Vector2 centerOffset = default)
        {
            // The quad covers the outline plus one extra pixel for the feathered edge.
            float quadHalf = outer + border + 1f;
            int segments = Mathf.Clamp(
                Mathf.CeilToInt(2f * Mathf.PI * (outer + border) / SegmentPixels),
                MinSegments,
                MaxSegments);

            frame.Place(
                _image.rectTransform,
                new Vector4(
                    centerOffset.x - quadHalf,
                    centerOffset.y - quadHalf,
                    centerOffset.x + quadHalf,
                    centerOffset.y + quadHalf));

            // Replaces the clear colour that CreateImage set.
            _image.color = Color.white;
            // Pixel sizes, including the 1-pixel feather, are converted to local units.
            _mesh.SetShape(
                frame.ToLocal(inner),
                frame.ToLocal(outer),
                frame.ToLocal(border),
                frame.ToLocal(1f),
                fill,
                borderColor,
                segments);
            // The image is enabled only after placement and shape are set.
            _image.enabled = true;
        }

        internal void Hide() => _image.enabled = false;
    }
}
