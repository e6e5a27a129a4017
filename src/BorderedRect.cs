using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair;

/// <summary>
/// One rectangle layer as the adapter sees it: a fill image plus four border strip
/// images, each placed at its own whole-pixel run.
/// </summary>
internal sealed class BorderedRect
{
    /// <summary>
    /// Apply indexes _strips by this order (0 Top, 1 Bottom, 2 Left, 3 Right); reordering swaps
    /// which strip goes where.
    /// </summary>
    private static readonly string[] SideNames = { "Top", "Bottom", "Left", "Right" };

    private readonly Image _fill;
    private readonly Image[] _strips = new Image[SideNames.Length];

    private BorderedRect(Transform layer, string name)
    {
        // Child names must match those made by BuildFill and BuildBorder.
        _fill = Find(layer, "Fill" + name);
        for (int side = 0; side < SideNames.Length; side++)
        {
            _strips[side] = Find(layer, "Outline" + name + SideNames[side]);
        }
    }

    internal static BorderedRect Bind(Transform layer, string name)
    {
        return new BorderedRect(layer, name);
    }

    // Build-time mirror image of Bind: the panel builder calls this pair instead of
    // restating the Fill/Outline child names as string literals.
    internal static void BuildBorder(Transform layer, string name)
    {
        foreach (string side in SideNames)
        {
            CrosshairPrefabFactory.CreateImage("Outline" + name + side, layer);
        }
    }

    internal static void BuildFill(Transform layer, string name)
    {
        CrosshairPrefabFactory.CreateImage("Fill" + name, layer);
    }

    // r: min x/y, max x/y in panel pixels. The top and bottom strips extend `border` past
    // each end so the fill's corners are covered; side strips meet the fill with no gap.
    internal void Apply(in PixelFrame frame, Vector4 r, Color fill, int border, Color borderColor)
    {
        Show(_fill, frame, r, fill);

        // With no border the fill is still shown; only the strips are hidden.
        if (border <= 0)
        {
            foreach (Image strip in _strips)
            {
                strip.enabled = false;
            }
            return;
        }

        // Example: r = (10,20,30,24), border 2 gives Top (8,24,32,26), Bottom (8,18,32,20), Left
        // (8,20,10,24), Right (30,20,32,24).
        float b = border;
        Show(_strips[0], frame, new Vector4(r.x - b, r.w, r.z + b, r.w + b), borderColor);  // Top
        Show(_strips[1], frame, new Vector4(r.x - b, r.y - b, r.z + b, r.y), borderColor);  // Bottom
        Show(_strips[2], frame, new Vector4(r.x - b, r.y, r.x, r.w), borderColor);           // Left
        Show(_strips[3], frame, new Vector4(r.z, r.y, r.z + b, r.w), borderColor);           // Right
    }

    internal void Hide()
    {
        _fill.enabled = false;
        foreach (Image strip in _strips)
        {
            strip.enabled = false;
        }
    }

    private static void Show(Image image, in PixelFrame frame, Vector4 r, Color color)
    {
        frame.Place(image.rectTransform, r);
        image.color = color;
        image.enabled = true;
    }

    private static Image Find(Transform layer, string name)
    {
        // A missing child makes Transform.Find return null, so this throws when binding.
        return layer.Find(name).GetComponent<Image>();
    }
}
