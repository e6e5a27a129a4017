/*
 * Replaces an Image's mesh with concentric circles of vertices that form a ring with optional
 * inner and outer borders and soft, alpha-faded edges. SetShape stores the parameters and marks
 * the vertices dirty only when they differ from the stored ones. When the graphic rebuilds,
 * ModifyMesh clears the default quad, turns the shape into an ordered list of radius and color
 * stops, places Segments vertices on a circle for each stop, and joins each neighbouring pair of
 * circles with two triangles per segment. Vertex colors blend between stops, so two stops one
 * feather apart give a soft edge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair
{
    [RequireComponent(typeof(Image))]
    internal sealed class RingMesh : MonoBehaviour, IMeshModifier
    {
        private readonly struct Stop
        {
            internal readonly float Radius;
            internal readonly Color32 Color;

            internal Stop(float radius, Color32 color)
            {
                Radius = radius;
                Color = color;
            }
        }

        private readonly List<Stop> _stops = new List<Stop>();
        private Shape _shape;
        private bool _hasShape;

        /// <summary>
        /// Cached on first use; RequireComponent keeps an Image on the same object.
        /// </summary>
        internal Image Image => _image != null ? _image : _image = GetComponent<Image>();
        private Image _image;

        internal void SetShape(float inner, float outer, float border, float feather, Color fill, Color borderColor, int segments)
        {
            Shape shape = new Shape(inner, outer, border, feather, fill, borderColor, segments);
            // An equal shape skips SetVerticesDirty, so calling SetShape each frame with the same
            // values does not rebuild the mesh.
            if (_hasShape && shape.Equals(_shape))
            {
                return;
            }

            _shape = shape;
            _hasShape = true;
            Image.SetVerticesDirty();
        }

        /// <summary>
        /// IMeshModifier's Mesh overload is left empty; geometry is built only through the
        /// VertexHelper overload.
        /// </summary>
        public void ModifyMesh(Mesh mesh) { }

        public void ModifyMesh(VertexHelper vertexHelper)
        {
            // Clearing drops the Image's own quad; with no shape set yet, the graphic draws
            // nothing.
            vertexHelper.Clear();
            if (!_hasShape)
            {
                return;
            }

            BuildStops(_shape);
            int segments = _shape.Segments;
            // Vertex index is ring × segments + segment; 64 segments give a step of 2π/64 ≈ 0.098
            // rad.
            float step = Mathf.PI * 2f / segments;
            for (int ring = 0; ring < _stops.Count; ring++)
            {
                Stop stop = _stops[ring];
                for (int segment = 0; segment < segments; segment++)
                {
                    float angle = segment * step;
                    Vector3 position = new Vector3(Mathf.Cos(angle) * stop.Radius, Mathf.Sin(angle) * stop.Radius);
                    vertexHelper.AddVert(position, stop.Color, Vector4.zero);
                }
            }

            // n stops make n − 1 bands of 2 × segments triangles; next wraps the last segment to 0
            // to close each band.
            for (int ring = 0; ring + 1 < _stops.Count; ring++)
            {
                int innerStart = ring * segments;
                int outerStart = (ring + 1) * segments;
                for (int segment = 0; segment < segments; segment++)
                {
                    int next = (segment + 1) % segments;
                    vertexHelper.AddTriangle(innerStart + segment, outerStart + segment, outerStart + next);
                    vertexHelper.AddTriangle(innerStart + segment, outerStart + next, innerStart + next);
                }
            }
        }

        private void BuildStops(Shape shape)
        {
            // Example with Inner 10, Outer 14, Border 2, Feather 1: edges 8, 10, 14, 16 and bands
            // border, fill, border give stops 7.5 (clear), 8.5, 9.5 (border), 10.5, 13.5 (fill),
            // 14.5, 15.5 (border), 16.5 (clear).
            _stops.Clear();
            float halfFeather = shape.Feather * 0.5f;
            bool hasBorder = shape.Border > 0f;
            List<float> edges = new List<float>(4);
            List<Color32> bands = new List<Color32>(3);
            // Only a ring with Inner above 0 has an inner border; its start is clamped at 0 when
            // Border exceeds Inner.
            if (hasBorder && shape.Inner > 0f)
            {
                edges.Add(Mathf.Max(0f, shape.Inner - shape.Border));
                bands.Add(shape.BorderColor);
            }

            edges.Add(shape.Inner);
            bands.Add(shape.Fill);
            edges.Add(shape.Outer);
            if (hasBorder)
            {
                bands.Add(shape.BorderColor);
                edges.Add(shape.Outer + shape.Border);
            }

            for (int edge = 0; edge < edges.Count; edge++)
            {
                Color32 before = edge == 0 ? Transparent(bands[0]) : bands[edge - 1];
                Color32 after = edge == edges.Count - 1 ? Transparent(bands[edge - 1]) : bands[edge];
                // An edge at or below 0 becomes a single stop at the center in the band's color,
                // so a disc stays solid to its middle instead of fading in.
                if (edge == 0 && edges[0] <= 0f)
                {
                    AddStop(0f, after);
                }
                else
                {
                    AddStop(edges[edge] - halfFeather, before);
                    AddStop(edges[edge] + halfFeather, after);
                }
            }
        }

        private void AddStop(float radius, Color32 color)
        {
            // Radii never decrease, and the first is raised to at least 0: with edges 10 and 10.5
            // and Feather 2, stops 9, 11, 9.5 and 11.5 become 9, 11, 11, 11.5, so bands collapse
            // instead of folding back.
            float previous = _stops.Count > 0 ? _stops[_stops.Count - 1].Radius : 0f;
            _stops.Add(new Stop(Mathf.Max(radius, previous), color));
        }

        /// <summary>
        /// Keeps the band's RGB so the fade only lowers alpha and does not blend toward black.
        /// </summary>
        private static Color32 Transparent(Color32 color) => new Color32(color.r, color.g, color.b, 0);

        private readonly struct Shape : System.IEquatable<Shape>
        {
            internal readonly float Inner;
            internal readonly float Outer;
            internal readonly float Border;
            internal readonly float Feather;
            internal readonly Color32 Fill;
            internal readonly Color32 BorderColor;
            internal readonly int Segments;

            internal Shape(float inner, float outer, float border, float feather, Color32 fill, Color32 borderColor, int segments)
            {
                Inner = inner;
                Outer = outer;
                Border = border;
                Feather = feather;
                Fill = fill;
                BorderColor = borderColor;
                Segments = segments;
            }

            /// <summary>
            /// SetShape's Color arguments become Color32 when the Shape is built, so colors that
            /// differ by less than one 8-bit step compare equal; the floats compare exactly.
            /// </summary>
            public bool Equals(Shape other) =>
                Inner == other.Inner && Outer == other.Outer && Border == other.Border && Feather == other.Feather &&
                Segments == other.Segments && Same(Fill, other.Fill) && Same(BorderColor, other.BorderColor);

            private static bool Same(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }
    }
}
