/*
 * Draws one count channel as a centred number, a row of outlined dots or a row of bordered bars,
 * inside a box given as left, bottom, right and top pixels. Callers ask Size for the box to
 * reserve and then pass that box to Apply. Build creates only the text child, which the
 * constructor finds by name. Dots and bars are built and bound under the same root the first time
 * a count needs them, then kept and hidden when the count drops. Apply switches off whatever the
 * current mode does not use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair;

/// <summary>A count indicator shown as numbered text, dots or bars.</summary>
internal sealed class CountIndicatorView
{
    /// <summary>TMP outline width, as a fraction of the font size, per pixel of border.</summary>
    private const float TextOutlinePerPixel = 0.15f;

    private readonly Transform _root;
    private readonly TextMeshProUGUI _text;
    /// <summary>
    /// Last values written to the label. The -1 starting values can never equal a count, because
    /// counts are clamped at zero, so the first ApplyText always writes the string.
    /// </summary>
    private CountNumberFormat _lastTextFormat;
    private int _lastTextCurrent = -1;
    private int _lastTextMaximum = -1;

    // Dots and bars are created on demand as the count grows.
    private readonly System.Collections.Generic.List<RingPart> _dots = new System.Collections.Generic.List<RingPart>();
    private readonly System.Collections.Generic.List<BorderedRect> _bars =
        new System.Collections.Generic.List<BorderedRect>();

    internal CountIndicatorView(Transform root)
    {
        _root = root;
        _text = root.Find("Text").GetComponent<TextMeshProUGUI>();
    }

    internal static void Build(Transform root)
    {
        var text = CrosshairPrefabFactory.CreateRect("Text", root);
        text.gameObject.AddComponent<CanvasRenderer>();
        var label = text.gameObject.AddComponent<RoR2.UI.HGTextMeshProUGUI>();
        label.raycastTarget = false;
        label.enableWordWrapping = false;
        label.overflowMode = TextOverflowModes.Overflow;
        label.alignment = TextAlignmentOptions.Center;
        label.text = string.Empty;
        label.enabled = false;
    }

    /// <summary>
    /// For numbers the width is estimated at 0.6 of the font size per character, and the 3 extra
    /// characters are the " / " separator: 12 / 20 at size 16 gives (2 + 3 + 2) * 0.6 * 16 = 67.2,
    /// rounded up to 68, by 16. Dots and bars get a row sized for the larger of current and
    /// maximum, with at least one element.
    /// </summary>
    internal Vector2 Size(in PixelFrame frame, CountIndicatorSettings settings, in CountIndicatorState state)
    {
        if (settings.Mode.Value == CountDisplayMode.Number)
        {
            int size = frame.Width(settings.FontSize.Value);
            const float advance = 0.6f;
            int digits = settings.NumberFormat.Value == CountNumberFormat.CurrentOnly
                ? Digits(state.Current)
                : Digits(state.Current) + 3 + Digits(state.Maximum);
            return new Vector2(Mathf.Ceil(digits * advance * size), size);
        }

        // While current stays within maximum, the box does not change as the count changes, so
        // boxes stacked after it stay put. The floor of 1 keeps the box non-empty when both values
        // are zero.
        int count = Mathf.Max(1, Mathf.Max(state.Current, state.Maximum));
        Vector2 element = ElementFootprint(frame, settings);
        float gap = frame.WholePixels(settings.Spacing.Value);
        // Example: 3 dots 8 pixels wide with a 2 pixel gap make a row 3 * 8 + 2 * 2 = 28 pixels
        // long.
        return settings.Layout.Value == CountLayout.Horizontal
            ? new Vector2(count * element.x + (count - 1) * gap, element.y)
            : new Vector2(element.x, count * element.y + (count - 1) * gap);
    }

    internal void Apply(in PixelFrame frame, CountIndicatorSettings settings, in CountIndicatorState state,
        Vector4 box)
    {
        CountDisplayMode mode = settings.Mode.Value;
        int border = IndicatorLayer.Border(frame, settings.Outline);
        Color fill = settings.Fill.Value;
        Color outline = settings.Outline.Color.Value;

        if (mode == CountDisplayMode.Number)
            ApplyText(frame, settings, state, box, border, fill, outline);
        else
            _text.enabled = false;

        // Outside Dots mode the wanted count is zero, so the loop hides every dot already built.
        // The bars below work the same way.
        int dots = mode == CountDisplayMode.Dots ? state.Current : 0;
        EnsureDots(dots);
        Vector2 element = ElementFootprint(frame, settings);
        float spacing = frame.WholePixels(settings.Spacing.Value);
        bool horizontal = settings.Layout.Value == CountLayout.Horizontal;
        for (int i = 0; i < _dots.Count; i++)
        {
            if (i >= dots)
            {
                _dots[i].Hide();
                continue;
            }
            Vector4 slot = Slot(box, element, spacing, horizontal, i);
            // The radius leaves room for the border on both sides, so the ring and its outline fit
            // inside the square slot.
            float radius = (element.x - 2 * border) * 0.5f;
            var center = new Vector2((slot.x + slot.z) * 0.5f, (slot.y + slot.w) * 0.5f);
            _dots[i].Apply(frame, 0f, radius, border, fill, outline, center);
        }

        int bars = mode == CountDisplayMode.Bars ? state.Current : 0;
        EnsureBars(bars);
        for (int i = 0; i < _bars.Count; i++)
        {
            if (i >= bars)
            {
                _bars[i].Hide();
                continue;
            }
            Vector4 slot = Slot(box, element, spacing, horizontal, i);
            // The bar is inset by the border so that its outline, drawn around the inner rect,
            // stays inside the slot.
            var inner = new Vector4(slot.x + border, slot.y + border, slot.z - border, slot.w - border);
            _bars[i].Apply(frame, inner, fill, border, outline);
        }
    }

    internal void Hide()
    {
        _text.enabled = false;
        foreach (RingPart dot in _dots)
            dot.Hide();
        foreach (BorderedRect bar in _bars)
            bar.Hide();
    }

    /// <summary>
    /// Size of one dot or bar including its outline on both sides. For bars, BarShape picks which
    /// axis takes the length.
    /// </summary>
    private static Vector2 ElementFootprint(in PixelFrame frame, CountIndicatorSettings settings)
    {
        int border = 2 * IndicatorLayer.Border(frame, settings.Outline);
        if (settings.Mode.Value == CountDisplayMode.Dots)
        {
            int ring = frame.Width(settings.DotSize.Value) + border;
            return new Vector2(ring, ring);
        }

        int length = frame.Width(settings.BarLength.Value);
        int thickness = frame.Width(settings.BarThickness.Value);
        return settings.BarShape.Value == BarOrientation.Vertical
            ? new Vector2(thickness + border, length + border)
            : new Vector2(length + border, thickness + border);
    }

    /// <summary>
    /// Places the <paramref name="i"/>-th of a row in reading order: left to right, or top to bottom.
    /// </summary>
    private static Vector4 Slot(Vector4 box, Vector2 element, float spacing, bool horizontal, int i)
    {
        if (horizontal)
        {
            float left = box.x + i * (element.x + spacing);
            return new Vector4(left, box.y, left + element.x, box.y + element.y);
        }
        // Vertical rows start at the box's top edge and step downward, so element 0 is the
        // uppermost.
        float top = box.w - i * (element.y + spacing);
        return new Vector4(box.x, top - element.y, box.x + element.x, top);
    }

    private void ApplyText(in PixelFrame frame, CountIndicatorSettings settings, in CountIndicatorState state,
        Vector4 box, int border, Color fill, Color outline)
    {
        // The string is rebuilt only when its content changes.
        CountNumberFormat format = settings.NumberFormat.Value;
        if (state.Current != _lastTextCurrent || state.Maximum != _lastTextMaximum || format != _lastTextFormat)
        {
            _lastTextCurrent = state.Current;
            _lastTextMaximum = state.Maximum;
            _lastTextFormat = format;
            _text.text = format == CountNumberFormat.CurrentOnly
                ? state.Current.ToString()
                : $"{state.Current} / {state.Maximum}";
        }

        frame.Place(_text.rectTransform, box);

        _text.fontSize = frame.ToLocal(frame.Width(settings.FontSize.Value));
        _text.color = fill;
        // TMP outline width is a fraction of the font size, capped at 1; a 2 pixel border gives
        // 0.3.
        _text.outlineWidth = border > 0 ? Mathf.Clamp01(border * TextOutlinePerPixel) : 0f;
        _text.outlineColor = outline;

        _text.enabled = true;
    }

    private void EnsureDots(int count)
    {
        // Children are named by index, such as Dot0 and Dot1, and bound right after creation. The
        // list only grows.
        while (_dots.Count < count)
        {
            string name = "Dot" + _dots.Count;
            RingPart.Build(_root, name);
            _dots.Add(RingPart.Bind(_root, name));
        }
    }

    private void EnsureBars(int count)
    {
        while (_bars.Count < count)
        {
            string name = "Bar" + _bars.Count;
            BorderedRect.BuildBorder(_root, name);
            BorderedRect.BuildFill(_root, name);
            _bars.Add(BorderedRect.Bind(_root, name));
        }
    }

    private static int Digits(int value)
        => value >= 100 ? 3 : value >= 10 ? 2 : 1;
}
