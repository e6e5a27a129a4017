/*
 * Lays out the indicator channels around the crosshair. Apply first measures how far the
 * configured bars, circle and centre dot reach, then adds each indicator type's configured
 * distance. It then gives each active channel a box from Take, progress channels first and counts
 * second. Take stacks boxes outward per placement using _slotDistance, which Apply resets on each
 * call, so channels on the same side line up one behind another. Inactive or disabled channels are
 * hidden. The static helpers are shared with the bar and count views for outline width and image
 * placement.
 */
using System;
using UnityEngine;

namespace RoR2CustomCrosshair;

internal sealed class IndicatorLayer
{
    /// <summary>
    /// These child names tie Build to the constructor's lookups, with one name per channel in each
    /// array.
    /// </summary>
    private static readonly string[] ProgressNames = { "Progress1", "Progress2" };
    private static readonly string[] CountNames = { "Count1", "Count2" };
    private const float StackSpacing = 6f;

    private readonly ProgressBarView[] _progress = new ProgressBarView[IndicatorFrame.Channels];
    private readonly CountIndicatorView[] _counts = new CountIndicatorView[IndicatorFrame.Channels];

    // Next free distance from the centre, per placement.
    private readonly float[] _slotDistance = new float[4];

    internal IndicatorLayer(Transform layer)
    {
        for (var i = 0; i < IndicatorFrame.Channels; i++)
        {
            _progress[i] = new ProgressBarView(layer.Find(ProgressNames[i]));
            _counts[i] = new CountIndicatorView(layer.Find(CountNames[i]));
        }
    }

    internal static void Build(Transform root, string name)
    {
        Transform layer = CrosshairPrefabFactory.CreateRect(name, root);
        foreach (string progressName in ProgressNames)
            ProgressBarView.Build(CrosshairPrefabFactory.CreateRect(progressName, layer));
        foreach (string countName in CountNames)
            CountIndicatorView.Build(CrosshairPrefabFactory.CreateRect(countName, layer));
    }

    internal void Apply(in PixelFrame frame, IndicatorFrame data)
    {
        ProgressBarSettings progress = CrosshairConfig.ProgressBar;
        CountIndicatorSettings counts = CrosshairConfig.CountIndicator;
        float staticExtent = StaticCrosshairExtent(frame);
        float progressStart = staticExtent + frame.WholePixels(progress.Distance.Value);
        float countStart = staticExtent + frame.WholePixels(counts.Distance.Value);

        for (int i = 0; i < _slotDistance.Length; i++)
            _slotDistance[i] = 0f;
        float spacing = frame.WholePixels(StackSpacing);

        for (var channel = 0; channel < IndicatorFrame.Channels; channel++)
        {
            ProgressIndicatorState state = data.Progress[channel];
            if (!state.Active || !progress.Enabled.Value)
            {
                _progress[channel].Hide();
                continue;
            }

            Vector2 size = _progress[channel].Size(frame, progress);
            _progress[channel].Apply(frame, progress, state,
                Take(frame, progress.Placement.Value, progressStart, size, spacing));
        }

        for (var channel = 0; channel < IndicatorFrame.Channels; channel++)
        {
            CountIndicatorState state = data.Counts[channel];
            if (!state.Active || !counts.Enabled.Value)
            {
                _counts[channel].Hide();
                continue;
            }

            Vector2 size = _counts[channel].Size(frame, counts, state);
            _counts[channel].Apply(frame, counts, state,
                Take(frame, counts.Placement.Value, countStart, size, spacing));
        }
    }

    private Vector4 Take(in PixelFrame frame, IndicatorPlacement placement, float start, Vector2 size,
        float spacing)
    {
        // The placement's integer value indexes _slotDistance, which has four entries.
        int slot = (int)placement;
        // A box never starts nearer than start, and a later box on the same side starts after the
        // previous one plus spacing. Example: with start 20, a 40 by 6 bar placed Above and
        // spacing 6, the bar gets y 20 to 26 and the next box above starts at 32.
        float distance = Mathf.Max(start, _slotDistance[slot]);
        bool vertical = placement is IndicatorPlacement.Above or IndicatorPlacement.Below;
        _slotDistance[slot] = distance + (vertical ? size.y : size.x) + spacing;

        // On the cross axis the box is centred on the crosshair and snapped to the pixel grid.
        float left = frame.SnapEdge(-size.x * 0.5f);
        float bottom = frame.SnapEdge(-size.y * 0.5f);
        switch (placement)
        {
            case IndicatorPlacement.Above:
                return new Vector4(left, distance, left + size.x, distance + size.y);
            case IndicatorPlacement.Below:
                return new Vector4(left, -distance - size.y, left + size.x, -distance);
            case IndicatorPlacement.Left:
                return new Vector4(-distance - size.x, bottom, -distance, bottom + size.y);
            // Any other placement is treated as Right.
            default:
                return new Vector4(distance, bottom, distance + size.x, bottom + size.y);
        }
    }

    /// <summary>The furthest reach of the existing crosshair, in pixels from its centre.</summary>
    private static float StaticCrosshairExtent(in PixelFrame frame)
    {
        float extent = Mathf.Max(BarsExtent(frame, CrosshairConfig.InnerBars),
            BarsExtent(frame, CrosshairConfig.OuterBars));

        CircleSettings circle = CrosshairConfig.Circle;
        if (circle.Enabled.Value)
        {
            // The circle's reach is its radius edge plus its stroke thickness, and then its
            // outline.
            float radius = frame.EdgeDistance(circle.Radius.Value) + frame.Width(circle.Thickness.Value);
            extent = Mathf.Max(extent, radius + Border(frame, circle.Outline));
        }

        DotSettings dot = CrosshairConfig.CenterDot;
        // The dot is centred, so only half its size counts toward the reach.
        if (dot.Enabled.Value)
            extent = Mathf.Max(extent, frame.CenteredSize(dot.Size.Value) * 0.5f + Border(frame, dot.Outline));

        return frame.SnapEdge(extent);
    }

    private static float BarsExtent(in PixelFrame frame, BarsSettings bars)
    {
        if (!bars.Enabled.Value)
            return 0f;
        return frame.EdgeDistance(bars.Gap.Value) + frame.Width(bars.Length.Value) + Border(frame, bars.Outline);
    }

    /// <summary>
    /// Outline width in whole pixels, or 0 when the outline is not visible. Callers treat 0 as no
    /// border.
    /// </summary>
    internal static int Border(in PixelFrame frame, OutlineSettings outline)
        => outline.Visible ? frame.Width(outline.Thickness.Value) : 0;

    internal static void PlaceBorder(in PixelFrame frame, UnityEngine.UI.Image[] strips, Vector4 r, int border, Color color)
    {
        // A zero or negative width hides all four strips.
        if (border <= 0)
        {
            foreach (UnityEngine.UI.Image strip in strips)
                strip.enabled = false;
            return;
        }

        float b = border;
        // The top and bottom strips span the full width including the corners, while left and
        // right cover only the inner height, so each corner is drawn once. The order is top,
        // bottom, left, right, matching ProgressBarView's strip names.
        Show(frame, strips[0], new Vector4(r.x - b, r.w, r.z + b, r.w + b), color);
        Show(frame, strips[1], new Vector4(r.x - b, r.y - b, r.z + b, r.y), color);
        Show(frame, strips[2], new Vector4(r.x - b, r.y, r.x, r.w), color);
        Show(frame, strips[3], new Vector4(r.z, r.y, r.z + b, r.w), color);
    }

    internal static void Show(in PixelFrame frame, UnityEngine.UI.Image image, Vector4 r, Color color)
    {
        frame.Place(image.rectTransform, r);
        image.color = color;
        image.enabled = true;
    }
}
