// Stand-in for the Unity engine (UnityEngine): canvas, camera, screen mapping, textures and sprites.
using System.Linq;

namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

/// <summary>A screen-space overlay root canvas spans the screen: one world unit is one screen pixel.</summary>
public sealed class Canvas : Behaviour
{
    [SerializeField] private RenderMode m_RenderMode;
    [SerializeField] private float m_ScaleFactor = 1f;

    public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; Layout(); } }
    public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value; Layout(); } }
    [field: SerializeField] public bool pixelPerfect { get; set; }
    [field: SerializeField] public Camera worldCamera { get; set; }

    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform t = transform.parent; t != null; t = t.parent)
                root = t.GetComponent<Canvas>() ?? root;
            return root;
        }
    }

    internal void Layout()
    {
        if (renderMode != RenderMode.ScreenSpaceOverlay || rootCanvas != this || !(transform is RectTransform rect))
            return;
        float scale = scaleFactor;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.localScale = new Vector3(scale, scale, 1f);
        rect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
        rect.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
    }
}

public static class RectTransformUtility
{
    // World space is screen space here: overlay canvases are laid out in pixels and nothing is projected.
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
}

public sealed class Camera : Behaviour
{
    [field: SerializeField] public float fieldOfView { get; set; } = 60f;
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;
}

public sealed class CanvasRenderer : Component { }

public sealed class Mesh : Object { }

public enum TextureFormat { RGBA32 = 4 }
public enum FilterMode { Point, Bilinear, Trilinear }
public enum TextureWrapMode { Repeat, Clamp }

public sealed class Texture2D : Object
{
    /// <summary>
    /// The format and mipChain arguments are ignored; the texture keeps only its size.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; internal set; }
    public int height { get; internal set; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }
}

public sealed class Sprite : Object
{
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
}

public static class ImageConversion
{
    private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    /// <summary>Takes the image size from a PNG's header; false for bytes that are not a PNG.</summary>
    public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
    {
        // Only the PNG header is read for width and height; no pixels are decoded, unlike Unity,
        // which also loads JPG data.
        if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature))
            return false;
        tex.width = BigEndian(data, 16);
        tex.height = BigEndian(data, 20);
        return true;
    }

    private static int BigEndian(byte[] data, int offset)
        => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
}
