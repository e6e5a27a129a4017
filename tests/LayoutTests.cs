/*
 * Checks the pixel arithmetic the drawing rests on. It covers PixelFrame's half-up rounding and
 * grid snapping, where IndicatorLayer puts counts and bars around the inner bars, how
 * ProgressBarView splits fill and background, and the size CountIndicatorView reports per mode.
 * Most tests build a view under a bare rect from CreateRect, apply it in the unit Frame and read
 * boxes back through Box, then destroy the rect. Settings are changed on CrosshairConfig inside a
 * Session.
 */
using RoR2CustomCrosshair;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RoR2CustomCrosshair.Tests;

/// <summary>The pixel rules the drawing rests on: grid snapping, indicator slots, bar fills and count sizes.</summary>
public class LayoutTests
{
    // One unit is one pixel and the origin is the snapped center, so a rect's box reads back in pixels.
    private static readonly PixelFrame Frame = new PixelFrame(1f, 1f, 0f, Vector2.zero, Vector2.zero);

    /// <summary>
    /// Returns (left, bottom, right, top) from the anchored center and size. For example, center
    /// (6, 1) with size (2, 1) gives (5, 0.5, 7, 1.5).
    /// </summary>
    private static Vector4 Box(Transform transform)
    {
        var rect = (RectTransform)transform;
        Vector2 half = rect.sizeDelta * 0.5f;
        return new Vector4(rect.anchoredPosition.x - half.x, rect.anchoredPosition.y - half.y,
            rect.anchoredPosition.x + half.x, rect.anchoredPosition.y + half.y);
    }

    [Fact]
    public void PixelFrameRoundsHalfUpAndSnapsRunsToTheirGrid()
    {
        var even = new PixelFrame(1f, 2f, 0f, new Vector2(100.4f, 50.6f), new Vector2(90f, 50f));
        var odd = new PixelFrame(1f, 1f, 0.5f, new Vector2(100.4f, 50.9f), Vector2.zero);
        // With grid offset 0 the center rounds to whole pixels, so (100.4, 50.6) becomes (100,
        // 51). With 0.5 it snaps to pixel middles, so (100.4, 50.9) becomes (100.5, 50.5).
        Assert.Equal(new Vector2(100f, 51f), even.Center);
        Assert.Equal(new Vector2(100.5f, 50.5f), odd.Center);
        // Halves round toward positive infinity, so -2.5 gives -2. This differs from Math.Round's
        // default, which would give 2 for 2.5.
        Assert.Equal(3, PixelFrame.RoundPx(2.5f));
        Assert.Equal(-2, PixelFrame.RoundPx(-2.5f));

        // Runs of an even pixel count need no offset and odd ones need 0.5.
        Assert.Equal(0f, PixelFrame.FractionFor(2f, 1f));
        Assert.Equal(0.5f, PixelFrame.FractionFor(3f, 1f));
        Assert.Equal(0.5f, PixelFrame.FractionFor(2f, 2f / 3f));

        // Sizes round to the parity the grid needs and never shrink to nothing. On the even frame
        // 3 becomes 4 and 0.2 becomes 2; on the odd frame 4 becomes 5 and 0.2 becomes 1.
        Assert.Equal(4, even.CenteredSize(3f));
        Assert.Equal(2, even.CenteredSize(0.2f));
        Assert.Equal(5, odd.CenteredSize(4f));
        Assert.Equal(1, odd.CenteredSize(0.2f));

        // Negative distances clamp to 0. Width keeps at least one pixel, while WholePixels lets
        // 0.1 round to zero.
        Assert.Equal(3f, even.EdgeDistance(2.5f));
        Assert.Equal(0f, even.EdgeDistance(-5f));
        Assert.Equal(3.5f, odd.EdgeDistance(3f));
        Assert.Equal(1, even.Width(0.1f));
        Assert.Equal(0, even.WholePixels(0.1f));

        RectTransform rect = CrosshairPrefabFactory.CreateRect("Placed", null);
        even.Place(rect, new Vector4(0f, 0f, 4f, 2f));
        Assert.Equal(new Vector2(6f, 1f), rect.anchoredPosition);  // (center offset (10, 1) + (2, 1)) / 2 px per unit
        // The 4 by 2 px box at 2 px per unit gives a size of 2 by 1.
        Assert.Equal(new Vector2(2f, 1f), rect.sizeDelta);
        Object.Destroy(rect.gameObject);
    }

    [Fact]
    public void IndicatorLayerPlacesEachIndicatorPastTheCrosshairAndStacksASide()
    {
        using var session = new Session();
        RectTransform root = CrosshairPrefabFactory.CreateRect("Root", null);
        IndicatorLayer.Build(root, "Indicators");
        Transform panel = root.Find("Indicators");
        var layer = new IndicatorLayer(panel);
        var data = new IndicatorFrame();
        // Counts get 2 of 2 and 1 of 1. The second progress channel is left at default, which is
        // inactive.
        data.SetCount(0, new CountIndicatorState(2, 2));
        data.SetCount(1, new CountIndicatorState(1, 1));
        data.SetProgress(0, new ProgressIndicatorState(0.5f, false));
        data.SetProgress(1, default);

        // Inner bars reach 4 + 8 + 1 px; indicators start 8 px further. Counts below, the bar on the right.
        layer.Apply(Frame, data);
        // Count1 starts 21 px down and its 6 px dot centers at -24. Two dots 3 px apart center at
        // x -4.5, which rounds half up to -4. Count2 stacks below, 6 px further, at -36.
        Assert.Equal(new Vector2(-4f, -24f), ((RectTransform)panel.Find("Count1").Find("Dot0")).anchoredPosition);
        Assert.Equal(new Vector2(0f, -36f), ((RectTransform)panel.Find("Count2").Find("Dot0")).anchoredPosition);
        // The bar starts 21 px to the right, so its fill inside a 1 px border runs from x 22 to
        // 26.
        Assert.Equal(new Vector4(22f, -12f, 26f, 0f), Box(panel.Find("Progress1").Find("Fill")));
        Assert.False(panel.Find("Progress2").Find("Fill").GetComponent<Image>().enabled);

        CrosshairConfig.CountIndicator.Placement.Value = IndicatorPlacement.Left;
        CrosshairConfig.ProgressBar.Placement.Value = IndicatorPlacement.Left;
        layer.Apply(Frame, data);
        // Placement Left mirrors the bar to x -26..-22.
        Assert.Equal(new Vector4(-26f, -12f, -22f, 0f), Box(panel.Find("Progress1").Find("Fill")));
        // The counts stack outside the bar: 21 + 6 px of bar + 6 px of spacing, then two 6 px dots 3 px apart.
        Assert.Equal(new Vector2(-36f, 0f), ((RectTransform)panel.Find("Count1").Find("Dot1")).anchoredPosition);
        Object.Destroy(root.gameObject);
    }

    [Fact]
    public void ProgressBarFillsFromTheConfiguredEndOrShowsWhole()
    {
        using var session = new Session();
        ProgressBarSettings settings = CrosshairConfig.ProgressBar;
        RectTransform root = CrosshairPrefabFactory.CreateRect("Bar", null);
        ProgressBarView.Build(root);
        var bar = new ProgressBarView(root);
        Image fill = root.Find("Fill").GetComponent<Image>();
        Image background = root.Find("Background").GetComponent<Image>();
        var quarter = new ProgressIndicatorState(0.25f, false);

        settings.Orientation.Value = BarOrientation.Horizontal;
        bar.Apply(Frame, settings, quarter, new Vector4(0f, 0f, 22f, 6f));
        // The 22 px bar's 1 px border leaves 20 px inside, so a quarter fills 5 px, from 1 to 6.
        // The background takes the rest, from 6 to 21.
        Assert.Equal(new Vector4(1f, 1f, 6f, 5f), Box(fill.transform));
        Assert.Equal(new Vector4(6f, 1f, 21f, 5f), Box(background.transform));
        settings.FillFrom.Value = FillFrom.RightOrTop;
        bar.Apply(Frame, settings, quarter, new Vector4(0f, 0f, 22f, 6f));
        Assert.Equal(new Vector4(16f, 1f, 21f, 5f), Box(fill.transform));

        // FillFrom stays RightOrTop, which on a vertical bar fills from the top, 16 to 21.
        settings.Orientation.Value = BarOrientation.Vertical;
        bar.Apply(Frame, settings, quarter, new Vector4(0f, 0f, 6f, 22f));
        Assert.Equal(new Vector4(1f, 16f, 5f, 21f), Box(fill.transform));
        settings.FillFrom.Value = FillFrom.LeftOrBottom;
        bar.Apply(Frame, settings, quarter, new Vector4(0f, 0f, 6f, 22f));
        Assert.Equal(new Vector4(1f, 1f, 5f, 6f), Box(fill.transform));
        Assert.Equal((Color32)settings.NotReady.Value, (Color32)fill.color);

        // Static mode fills the whole inside in the ready color whatever the value, and hides the
        // background.
        settings.Mode.Value = ProgressBarMode.Static;
        bar.Apply(Frame, settings, new ProgressIndicatorState(0.25f, true), new Vector4(0f, 0f, 6f, 22f));
        Assert.Equal(new Vector4(1f, 1f, 5f, 21f), Box(fill.transform));
        Assert.Equal((Color32)settings.Ready.Value, (Color32)fill.color);
        Assert.False(background.enabled);
        Object.Destroy(root.gameObject);
    }

    [Fact]
    public void CountIndicatorSizeFollowsItsMode()
    {
        using var session = new Session();
        CountIndicatorSettings settings = CrosshairConfig.CountIndicator;
        RectTransform root = CrosshairPrefabFactory.CreateRect("Count", null);
        CountIndicatorView.Build(root);
        var view = new CountIndicatorView(root);
        var state = new CountIndicatorState(3, 12);

        // Dots: one 4 px dot with a 1 px border per count up to the maximum, 3 px apart.
        Assert.Equal(new Vector2(12 * 6 + 11 * 3, 6f), view.Size(Frame, settings, state));
        settings.Layout.Value = CountLayout.Vertical;
        Assert.Equal(new Vector2(6f, 12 * 6 + 11 * 3), view.Size(Frame, settings, state));
        // Layout stays Vertical, so bars stack downward, each 5 by 10 px with the same 3 px gap.
        settings.Mode.Value = CountDisplayMode.Bars;
        Assert.Equal(new Vector2(5f, 12 * 10 + 11 * 3), view.Size(Frame, settings, state));
        // Number mode sizes to its text, so the current-of-maximum format is wider at the same 14
        // px height.
        settings.Mode.Value = CountDisplayMode.Number;
        Assert.Equal(new Vector2(9f, 14f), view.Size(Frame, settings, state));
        settings.NumberFormat.Value = CountNumberFormat.CurrentOfMaximum;
        Assert.Equal(new Vector2(51f, 14f), view.Size(Frame, settings, state));
        Object.Destroy(root.gameObject);
    }
}
