/*
 * Draws a crosshair built from child layers (circle, outer bars, inner bars, center dot and an
 * optional indicator panel) and redraws them only when something that affects their pixels has
 * changed. Awake finds the children by the names CrosshairPrefabFactory exports and wraps them
 * with their CrosshairConfig sections, then LateUpdate runs Refresh every frame. Refresh finds the
 * parent Canvas and HudCrosshairDriver lazily and measures pixels per canvas unit and the screen
 * positions of the root and of the intended center. It compares these, along with the config
 * revision, screen size, driver offsets and indicator frame, against the values kept from the last
 * redraw, and repaints only the layers whose inputs differ.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair
{
    internal sealed class ProceduralCrosshairView : MonoBehaviour
    {
        /// <summary>
        /// CreateFrame divides the screen by this reference size and keeps the smaller ratio as
        /// uiScale: 2560x1440 gives min(1.333, 1.333) = 1.333, and 3440x1440 gives min(1.792,
        /// 1.333) = 1.333.
        /// </summary>
        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;

        private RectTransform _rect;
        private RectTransform _root;
        private CircleLayer _circle;
        private BarsLayer _outerBars;
        private BarsLayer _innerBars;
        private CenterDotLayer _centerDot;
        private Canvas _canvas;
        private HudCrosshairDriver _driver;
        /// <summary>
        /// Screen width and height are never -1, so the first Refresh that gets past the canvas
        /// checks always counts as a layout change and draws every layer.
        /// </summary>
        private int _lastRevision = -1;
        private int _lastScreenWidth = -1;
        private int _lastScreenHeight = -1;
        private float _lastPixelsPerUnit = -1f;
        private Vector2 _lastRootScreen;
        private Vector2 _lastAnchorScreen;
        private DynamicOffsets _lastOffsets;
        private IndicatorLayer _indicators;
        /// <summary>
        /// A separate instance filled by CopyTo, so the change test compares against the values as
        /// they were drawn rather than against the driver's object.
        /// </summary>
        private readonly IndicatorFrame _lastIndicators = new IndicatorFrame();

        private void Awake()
        {
            _rect = (RectTransform)transform;
            _root = (RectTransform)transform.Find(CrosshairPrefabFactory.ProceduralRootName);
            _circle = new CircleLayer(_root, CrosshairPrefabFactory.CircleLayerName, CrosshairConfig.Circle);
            _outerBars = new BarsLayer(_root, CrosshairPrefabFactory.OuterBarsLayerName, CrosshairConfig.OuterBars);
            _innerBars = new BarsLayer(_root, CrosshairPrefabFactory.InnerBarsLayerName, CrosshairConfig.InnerBars);
            _centerDot = new CenterDotLayer(_root, CrosshairPrefabFactory.CenterDotLayerName, CrosshairConfig.CenterDot);
            // The indicator panel is the one optional child: without it _indicators stays null,
            // and Refresh neither reads nor draws indicators.
            Transform panelTransform = _root.Find(CrosshairPrefabFactory.IndicatorLayerName);
            _indicators = panelTransform != null ? new IndicatorLayer(panelTransform) : null;
            // Draws at once if a Canvas parent already exists; otherwise Refresh returns early and
            // LateUpdate retries.
            Refresh();
        }

        /// <summary>
        /// A new parent may bring a different canvas or driver, so both cached lookups are cleared
        /// and the next Refresh searches upward again.
        /// </summary>
        private void OnTransformParentChanged()
        {
            _canvas = null;
            _driver = null;
        }

        private void LateUpdate()
        {
            Refresh();
        }

        private void Refresh()
        {
            // Until a Canvas is found, nothing is drawn and none of the remembered values change.
            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>();
                if (_canvas == null)
                {
                    return;
                }
            }

            Canvas rootCanvas = _canvas.rootCanvas;
            float pixelsPerUnit = GetPixelsPerUnit(rootCanvas);
            // A zero or negative canvas scale leaves no usable pixel mapping, so the frame is
            // skipped.
            if (pixelsPerUnit <= 0f)
            {
                return;
            }

            // Overlay canvases map to the screen without a camera, which RectTransformUtility
            // takes as null; other render modes use the canvas's world camera.
            Camera camera = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;
            Vector2 rootScreen = RectTransformUtility.WorldToScreenPoint(camera, _root.position);
            Vector2 anchorScreen = RectTransformUtility.WorldToScreenPoint(camera, GetIntendedCenterWorld());
            if (_driver == null)
            {
                _driver = GetComponentInParent<HudCrosshairDriver>();
            }

            // Without a driver the offsets are the struct default and indicators stay null, so the
            // panel is neither compared nor redrawn.
            DynamicOffsets offsets = _driver != null ? _driver.GetDynamicOffsets() : new DynamicOffsets();
            IndicatorFrame indicators = _indicators != null && _driver != null ? _driver.GetIndicators() : null;
            // Positions are compared by squared distance against 1e-6, so a shift of 0.001 pixel
            // or more counts as a layout change.
            bool layoutChanged = _lastRevision != CrosshairConfig.Revision ||
                _lastScreenWidth != Screen.width ||
                _lastScreenHeight != Screen.height ||
                !Mathf.Approximately(_lastPixelsPerUnit, pixelsPerUnit) ||
                (_lastRootScreen - rootScreen).sqrMagnitude >= 0.000001f ||
                (_lastAnchorScreen - anchorScreen).sqrMagnitude >= 0.000001f;
            bool offsetsChanged = !_lastOffsets.Equals(offsets);
            // A null frame never counts as a change, so the panel keeps whatever it last showed.
            bool indicatorsChanged = indicators != null && !indicators.ContentEquals(_lastIndicators);
            if (!layoutChanged && !offsetsChanged && !indicatorsChanged)
            {
                return;
            }

            PixelFrame frame = CreateFrame(pixelsPerUnit, anchorScreen, rootScreen);
            // Shape layers skip indicator-only changes, and the panel skips offset-only changes.
            if (layoutChanged | offsetsChanged)
            {
                _circle.Apply(frame, offsets.Circle);
                _outerBars.Apply(frame, offsets.OuterBars);
                _innerBars.Apply(frame, offsets.InnerBars);
                _centerDot.Apply(frame);
            }

            if (indicators != null && (layoutChanged | indicatorsChanged))
            {
                _indicators.Apply(frame, indicators);
                // Copied after Apply so the remembered frame matches what is on screen, including
                // on layout-only redraws.
                indicators.CopyTo(_lastIndicators);
            }

            LogLayoutOnce(rootCanvas, frame, rootScreen, anchorScreen);
            // Updated only on passes that found a change; every early return above either drew
            // nothing or found these values already equal.
            _lastRevision = CrosshairConfig.Revision;
            _lastScreenWidth = Screen.width;
            _lastScreenHeight = Screen.height;
            _lastPixelsPerUnit = pixelsPerUnit;
            _lastRootScreen = rootScreen;
            _lastAnchorScreen = anchorScreen;
            _lastOffsets = offsets;
        }

        private PixelFrame CreateFrame(float pixelsPerUnit, Vector2 anchorScreen, Vector2 rootScreen)
        {
            float uiScale = Mathf.Min(Screen.width / ReferenceWidth, Screen.height / ReferenceHeight);
            // The center fraction comes from the first enabled layer in the order inner bars,
            // outer bars, center dot, using its thickness or size; with none enabled it is 0.
            float centerFraction = _innerBars.Enabled
                ? PixelFrame.FractionFor(_innerBars.Thickness, uiScale)
                : _outerBars.Enabled
                    ? PixelFrame.FractionFor(_outerBars.Thickness, uiScale)
                    : _centerDot.Enabled ? PixelFrame.FractionFor(_centerDot.Size, uiScale) : 0f;
            return new PixelFrame(uiScale, pixelsPerUnit, centerFraction, anchorScreen, rootScreen);
        }

        private float GetPixelsPerUnit(Canvas rootCanvas)
        {
            float canvasLossyScaleX = rootCanvas.transform.lossyScale.x;
            if (canvasLossyScaleX <= 0f)
            {
                return 0f;
            }

            // Canvas scaleFactor times the root's x scale relative to the canvas: scaleFactor 1.5,
            // root lossy x 0.02 and canvas lossy x 0.01 give 1.5 × 2 = 3.
            return rootCanvas.scaleFactor * (_root.lossyScale.x / canvasLossyScaleX);
        }

        private Vector3 GetIntendedCenterWorld()
        {
            Transform parent = _rect.parent;
            if (parent == null)
            {
                return _root.position;
            }

            // Subtracts this view's anchoredPosition, turned into a world vector by its parent,
            // from the root's position, giving where the crosshair would sit with no offset.
            return _root.position - parent.TransformVector(_rect.anchoredPosition);
        }

        /// <summary>
        /// Static, so every view shares one log history: a line is written once for each new
        /// combination of screen size and pixels per unit, not once per view.
        /// </summary>
        private static int _loggedScreenWidth = -1;
        private static int _loggedScreenHeight = -1;
        private static float _loggedPixelsPerUnit = -1f;

        private void LogLayoutOnce(Canvas rootCanvas, in PixelFrame frame, Vector2 rootScreen, Vector2 anchorScreen)
        {
            if (_loggedScreenWidth == Screen.width &&
                _loggedScreenHeight == Screen.height &&
                Mathf.Approximately(_loggedPixelsPerUnit, frame.PixelsPerUnit))
            {
                return;
            }

            _loggedScreenWidth = Screen.width;
            _loggedScreenHeight = Screen.height;
            _loggedPixelsPerUnit = frame.PixelsPerUnit;
            Plugin.Log.LogDebug(
                $"Crosshair layout: screen {Screen.width}x{Screen.height}, canvas {rootCanvas.renderMode} " +
                $"scaleFactor {rootCanvas.scaleFactor:0.###} pixelPerfect {rootCanvas.pixelPerfect}, " +
                $"px/unit {frame.PixelsPerUnit:0.###}, crosshair anchoredPosition {_rect.anchoredPosition}, " +
                $"root at {rootScreen.x:0.###},{rootScreen.y:0.###} px, anchor {anchorScreen.x:0.###},{anchorScreen.y:0.###} px, " +
                $"snapped center {frame.Center.x},{frame.Center.y}.");
        }
    }
}
