// Stand-in for the Unity engine's UI (UnityEngine.UI) and TextMesh Pro (TMPro): graphics as data, no rendering.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    public sealed class VertexHelper
    {
        public readonly List<Vector3> positions = new List<Vector3>();
        public readonly List<Color32> colors = new List<Color32>();
        public readonly List<int> triangles = new List<int>();

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            triangles.Clear();
        }

        /// <summary>
        /// uv0 is dropped here, unlike Unity's VertexHelper, which stores it with the vertex.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) => triangles.AddRange(new[] { idx0, idx1, idx2 });
    }

    /// <summary>A dirty graphic is rebuilt at the end of the frame: its quad, then each mesh modifier on it.</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        private bool _dirty = true;

        public Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        [field: SerializeField] public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The stand-in's own: the mesh of the last rebuild, for the host to read.</summary>
        public VertexHelper rebuiltMesh { get; private set; }

        public void SetVerticesDirty() => _dirty = true;

        private protected override void OnEnabledChanged() => _dirty = true;

        internal void RebuildIfDirty()
        {
            if (!_dirty || !isActiveAndEnabled)
                return;
            _dirty = false;
            var mesh = new VertexHelper();
            Rect r = rectTransform.rect;
            Color32 c = color;
            mesh.AddVert(new Vector3(r.x, r.y), c, Vector4.zero);
            mesh.AddVert(new Vector3(r.x, r.y + r.height), c, Vector4.zero);
            mesh.AddVert(new Vector3(r.x + r.width, r.y + r.height), c, Vector4.zero);
            mesh.AddVert(new Vector3(r.x + r.width, r.y), c, Vector4.zero);
            mesh.AddTriangle(0, 1, 2);
            mesh.AddTriangle(2, 3, 0);
            foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
                modifier.ModifyMesh(mesh);
            rebuiltMesh = mesh;
        }
    }

    public class MaskableGraphic : Graphic
    {
        [field: SerializeField] public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic { }
    public class RawImage : MaskableGraphic { }

    // Layout and effect components: plain components here.
    public class AspectRatioFitter : MonoBehaviour { }
    public class LayoutElement : MonoBehaviour { }
    public class ContentSizeFitter : MonoBehaviour { }
    public class HorizontalLayoutGroup : MonoBehaviour { }
    public class VerticalLayoutGroup : MonoBehaviour { }
    public class GridLayoutGroup : MonoBehaviour { }
    public class Shadow : MonoBehaviour { }
    public class Outline : Shadow { }
}

namespace TMPro
{
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }
    public enum TextAlignmentOptions { Center = 514, Left = 513, Right = 516 }

    public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
        /// <summary>
        /// Setting text does not mark the graphic dirty here, unlike TextMesh Pro, which
        /// regenerates its mesh when the text changes.
        /// </summary>
        [field: SerializeField] public string text { get; set; }
        [field: SerializeField] public float fontSize { get; set; } = 36f;
        [field: SerializeField] public float outlineWidth { get; set; }
        [field: SerializeField] public Color32 outlineColor { get; set; }
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; }
        [field: SerializeField] public TextOverflowModes overflowMode { get; set; }
        [field: SerializeField] public bool enableWordWrapping { get; set; } = true;
    }
}
