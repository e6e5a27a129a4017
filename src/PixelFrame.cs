using System;
using UnityEngine;

namespace RoR2CustomCrosshair;

/// <summary>
/// Maps the overlay's logical pixel space onto display pixels, and turns logical pixel
/// arithmetic into local coordinates exact at the display resolution. Runs with an even
/// pixel count are centered on whole pixels (fraction 0), odd ones on half pixels
/// (fraction 0.5).
/// </summary>
internal readonly struct PixelFrame
{
    internal readonly float ResolutionScale;
    internal readonly float PixelsPerUnit;
    internal readonly float CenterFraction;
    // The anchor the drawn art is centered at, snapped to the pixel grid.
    internal readonly Vector2 Center;
    internal readonly Vector2 OriginOffset;

    internal PixelFrame(float resolutionScale, float pixelsPerUnit, float centerFraction,
        Vector2 anchorScreen, Vector2 rootScreen)
    {
        ResolutionScale = resolutionScale;
        PixelsPerUnit = pixelsPerUnit;
        CenterFraction = centerFraction;
        // Example: anchor x 960.3 snaps to 960.5 at fraction 0.5 and to 960 at fraction 0.
        Center = new Vector2(SnapToGrid(anchorScreen.x, centerFraction),
            SnapToGrid(anchorScreen.y, centerFraction));
        // Added in Place, so rectangles are given relative to the snapped center, not the root.
        OriginOffset = Center - rootScreen;
    }

    // The grid fraction for a representative logical size: 0 for an even pixel count,
    // 0.5 for an odd one.
    internal static float FractionFor(float logicalSize, float resolutionScale)
    {
        // Example: size 3 at scale 1.5 is 4.5, rounded to 5 pixels, odd, so 0.5.
        int count = Mathf.Max(1, RoundPx(logicalSize * resolutionScale));
        return count % 2 == 0 ? 0f : 0.5f;
    }

    // A run's pixel count, at least one pixel.
    internal int Width(float logical)
    {
        return Mathf.Max(1, RoundPx(logical * ResolutionScale));
    }

    // A run's centered size, parity-matched to the grid: even (at least 2) on a whole-pixel
    // grid, odd (at least 1) on a half-pixel grid, so the run spreads evenly about its center.
    internal int CenteredSize(float logical)
    {
        float scaled = logical * ResolutionScale;
        if (CenterFraction == 0f)
        {
            // Example: scaled 5 gives 2 * RoundPx(2.5) = 6; scaled 1 gives 2, the minimum.
            return Mathf.Max(2, 2 * RoundPx(scaled * 0.5f));
        }
        // Example: scaled 4 gives 5; scaled 3.9 gives 3.
        return Mathf.Max(1, 2 * (int)Mathf.Floor(scaled * 0.5f) + 1);
    }

    // The distance from center to an edge, never negative, snapped to the grid.
    internal float EdgeDistance(float logical, float extraPixels = 0f)
    {
        // Negative logical is clamped before the extra pixels are added, and the sum is clamped
        // again, so negative extras cannot go below 0.
        float distance = Mathf.Max(0f, Mathf.Max(0f, logical) * ResolutionScale + extraPixels);
        // Example: fraction 0.5, distance 3.2 gives floor(4.2) - 0.5 = 3.5.
        return Mathf.Floor(CenterFraction + distance + 0.5f) - CenterFraction;
    }

    // A size's whole pixel count; unlike Width a collapsed size stays zero.
    internal int WholePixels(float logical)
    {
        return Mathf.Max(0, RoundPx(logical * ResolutionScale));
    }

    // An edge offset snapped half-up to the grid.
    internal float SnapEdge(float offset)
    {
        return Mathf.Floor(CenterFraction + offset + 0.5f) - CenterFraction;
    }

    internal float ToLocal(float pixels)
    {
        return pixels / PixelsPerUnit;
    }

    // Positions a rectangle given in overlay pixels (min x/y, max x/y) relative to the
    // snapped center.
    internal void Place(RectTransform rect, Vector4 pixelRect)
    {
        Vector2 pos = new Vector2((pixelRect.x + pixelRect.z) * 0.5f, (pixelRect.y + pixelRect.w) * 0.5f);
        Vector2 size = new Vector2(pixelRect.z - pixelRect.x, pixelRect.w - pixelRect.y);

        // Pixel values are divided by PixelsPerUnit to become local units.
        rect.anchoredPosition = (OriginOffset + pos) / PixelsPerUnit;
        rect.sizeDelta = size / PixelsPerUnit;
    }

    // Half-up rounding (floor of value + 0.5); Round()'s ties-to-even would shift exact halves.
    internal static int RoundPx(float value)
    {
        // Example: 2.5 gives 3 and -2.5 gives -2.
        return (int)Mathf.Floor(value + 0.5f);
    }

    // Nearest point of the run grid: integers at fraction 0, half-integers at 0.5.
    private static float SnapToGrid(float value, float fraction)
    {
        return Mathf.Floor(value - fraction + 0.5f) + fraction;
    }
}
