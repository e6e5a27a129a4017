/*
 * Draws one progress channel inside a box given by the caller: a fill, an optional background for
 * the unfilled part, and four outline strips around the inner rect. Build creates the children and
 * the constructor finds them by name. Size reports the box including the outline on both sides. In
 * Dynamic mode the fill length follows progress. In any other mode the fill covers the whole bar,
 * and only its colour shows whether the value is ready.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair;

/// <summary>A bordered progress bar: a slot with a background, driven by a fill, or a fill alone.</summary>
internal sealed class ProgressBarView
{
    private static readonly string[] StripNames = { "BorderTop", "BorderBottom", "BorderLeft", "BorderRight" };

    private readonly Image _background;
    private readonly Image _fill;
    private readonly Image[] _strips = new Image[StripNames.Length];

    internal ProgressBarView(Transform root)
    {
        _background = root.Find("Background").GetComponent<Image>();
        _fill = root.Find("Fill").GetComponent<Image>();
        for (int i = 0; i < StripNames.Length; i++)
            _strips[i] = root.Find(StripNames[i]).GetComponent<Image>();
    }

    internal static void Build(Transform root)
    {
        // Creation order sets the draw order among siblings, so the fill, created last, renders
        // over the background and the strips.
        foreach (string strip in StripNames)
            CrosshairPrefabFactory.CreateImage(strip, root);
        CrosshairPrefabFactory.CreateImage("Background", root);
        CrosshairPrefabFactory.CreateImage("Fill", root);
    }

    internal Vector2 Size(in PixelFrame frame, ProgressBarSettings settings)
    {
        int length = frame.Width(settings.Length.Value);
        int thickness = frame.Width(settings.Thickness.Value);
        int border = 2 * IndicatorLayer.Border(frame, settings.Outline);
        return settings.Orientation.Value == BarOrientation.Horizontal
            ? new Vector2(length + border, thickness + border)
            : new Vector2(thickness + border, length + border);
    }

    internal void Apply(in PixelFrame frame, ProgressBarSettings settings, in ProgressIndicatorState state,
        Vector4 box)
    {
        int border = IndicatorLayer.Border(frame, settings.Outline);
        var inner = new Vector4(box.x + border, box.y + border, box.z - border, box.w - border);

        Color fillColor = state.Ready ? settings.Ready.Value : settings.NotReady.Value;

        if (settings.Mode.Value == ProgressBarMode.Dynamic)
        {
            bool horizontal = settings.Orientation.Value == BarOrientation.Horizontal;
            bool fillFromNegative = settings.FillFrom.Value == FillFrom.LeftOrBottom;

            float span = horizontal ? inner.z - inner.x : inner.w - inner.y;
            // The filled length is rounded to whole pixels. Example: a 100 pixel span at progress
            // 0.3 fills 30 pixels. Filling from the left puts the split at inner.x + 30, with the
            // filled rect to its left and the empty rect to its right.
            float filled = Mathf.Round(Mathf.Clamp01(state.Progress) * span);
            float split = horizontal
                ? (fillFromNegative ? inner.x + filled : inner.z - filled)
                : (fillFromNegative ? inner.y + filled : inner.w - filled);

            Vector4 filledRect = horizontal
                ? (fillFromNegative ? new Vector4(inner.x, inner.y, split, inner.w) : new Vector4(split, inner.y, inner.z, inner.w))
                : (fillFromNegative ? new Vector4(inner.x, inner.y, inner.z, split) : new Vector4(inner.x, split, inner.z, inner.w));
            Vector4 emptyRect = horizontal
                ? (fillFromNegative ? new Vector4(split, inner.y, inner.z, inner.w) : new Vector4(inner.x, inner.y, split, inner.w))
                : (fillFromNegative ? new Vector4(inner.x, split, inner.z, inner.w) : new Vector4(inner.x, inner.y, inner.z, split));

            // When nothing is filled, the fill image is disabled rather than drawn at zero size.
            // The background is likewise hidden once the bar is full.
            if (filled > 0f)
                IndicatorLayer.Show(frame, _fill, filledRect, fillColor);
            else
                _fill.enabled = false;

            if (settings.ShowBackground.Value && filled < span)
                IndicatorLayer.Show(frame, _background, emptyRect, settings.Background.Value);
            else
                _background.enabled = false;
        }
        else
        {
            IndicatorLayer.Show(frame, _fill, inner, fillColor);
            _background.enabled = false;
        }

        // The border is placed around the inner rect, so it reaches back out to the edges of the
        // given box.
        IndicatorLayer.PlaceBorder(frame, _strips, inner, border, settings.Outline.Color.Value);
    }

    internal void Hide()
    {
        _fill.enabled = false;
        _background.enabled = false;
        foreach (Image strip in _strips)
            strip.enabled = false;
    }
}
