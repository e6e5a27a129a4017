/*
 * Runs as a component on each HUD, swapping the vanilla crosshair prefab and supplying spread
 * offsets and indicator data. While enabled it handles pickCrosshairGlobal. When the camera shows
 * the local user's own living body and the mod is enabled, CrosshairDisplayPolicy may return a
 * replacement template, and the driver records whether it is replacing. GetDynamicOffsets and
 * GetIndicators return real data only while replacing. Offsets come from the first spread source
 * that accepts the body, projected to pixels and rounded to quarter-pixel steps. Indicator samples
 * are cached per frame and body, so the pick handler and GetIndicators share one sample.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.UI;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Attaches the crosshair driver to every new HUD instance. Subscribing to
    /// <c>CrosshairManager.pickCrosshairGlobal</c> happens in the driver's OnEnable, so the hook list
    /// always matches the component's enabled state.
    /// </summary>
    internal sealed class HudCrosshairDriver : MonoBehaviour
    {
        /// <summary>
        /// Source order defines precedence; the first source willing to handle a body wins outright.
        /// </summary>
        private static readonly ISpreadSource[] SpreadSources = CreateSpreadSources();

        /// <summary>
        /// Offsets snap to multiples of this step. The same step is the smallest pixel change that
        /// counts as new for logging.
        /// </summary>
        private const float OffsetStepPixels = 0.25f;
        /// <summary>
        /// Seconds of unscaled time that must pass between logs when only the pixel value has
        /// changed.
        /// </summary>
        private const float SpreadLogInterval = 1f;

        /// <summary>
        /// Each driver owns its resolver, so the body-to-source choice is cached per HUD even
        /// though the source array is static and shared.
        /// </summary>
        private readonly SpreadSourceResolver _spreadResolver = new SpreadSourceResolver(SpreadSources);
        private readonly IndicatorSourceResolver _indicatorResolver = new IndicatorSourceResolver(SurvivorIndicators.Create());
        private readonly IndicatorFrame _indicators = new IndicatorFrame();
        /// <summary>
        /// -1 never equals Time.frameCount, so the first SampleIndicators call always samples.
        /// </summary>
        private int _indicatorFrameNumber = -1;
        /// <summary>
        /// -1 sits at least one step away from any projected value, since pixels are never
        /// negative, so the first sample counts as changed.
        /// </summary>
        private float _lastLoggedPixels = -1f;
        private float _nextSpreadLogTime;
        private string _lastLoggedContext;

        /// <summary>
        /// The Commando, Bandit and Toolbot sources come first, so they win over any base-game or
        /// expansion table that would also accept those bodies.
        /// </summary>
        private static ISpreadSource[] CreateSpreadSources()
        {
            List<ISpreadSource> sources = new List<ISpreadSource>
            {
                new CommandoSpreadSource(),
                new BanditSpreadSource(),
                new ToolbotSpreadSource()
            };
            sources.AddRange(BaseGameSurvivorSpread.Create());
            sources.AddRange(DlcSurvivorSpread.Create());
            return sources.ToArray();
        }

        private RoR2.CharacterBody _indicatorBody;
        private CrosshairManager _crosshairManager;
        private bool _replacing;

        internal static void Attach(HUD hud)
        {
            // Adds the component only once per HUD, so repeated calls for the same HUD change
            // nothing.
            if (!hud.GetComponent<HudCrosshairDriver>())
            {
                hud.gameObject.AddComponent<HudCrosshairDriver>();
            }
        }

        private void Awake()
        {
            // Cached once here. Without a CrosshairManager the driver never subscribes,
            // GetDynamicOffsets returns default and GetIndicators returns an emptied frame.
            _crosshairManager = GetComponent<CrosshairManager>();
            if (!_crosshairManager)
            {
                Plugin.Log.LogWarning("HUD '" + name + "' has no CrosshairManager; custom crosshair unavailable.");
            }
        }

        private void OnEnable()
        {
            if (_crosshairManager)
            {
                _crosshairManager.pickCrosshairGlobal += OnPickCrosshair;
            }
        }

        private void OnDisable()
        {
            if (_crosshairManager)
            {
                _crosshairManager.pickCrosshairGlobal -= OnPickCrosshair;
            }
            // Releasing on disable stops the getters from supplying data and logs the release if
            // the driver was replacing.
            SetReplacing(false, null);
        }

        private void OnPickCrosshair(CrosshairManager manager, ref GameObject crosshairPrefab)
        {
            CharacterBody body = GetOwnLiveBody(manager);
            // Indicators are sampled before the template is chosen, so the policy sees this
            // frame's indicators. The sample stays cached for GetIndicators in the same frame.
            GameObject replacement = body != null && CrosshairConfig.Enabled.Value
                ? CrosshairDisplayPolicy.ChooseTemplate(body, crosshairPrefab, SampleIndicators(body))
                : null;
            // A null replacement leaves the vanilla prefab untouched and turns replacing off.
            if (replacement != null)
            {
                crosshairPrefab = replacement;
            }
            SetReplacing(replacement != null, body);
        }

        internal DynamicOffsets GetDynamicOffsets()
        {
            if (!_replacing || !_crosshairManager)
            {
                return default;
            }

            CameraRigController rig = _crosshairManager.cameraRigController;
            RoR2.CharacterBody body = GetOwnLiveBody(_crosshairManager);
            Camera camera = rig ? rig.sceneCam : null;
            // A missing body or camera, or a source that declines or is absent, yields default
            // offsets.
            if (body == null || camera == null || !_spreadResolver.TrySample(body, out SpreadSample sample, out ISpreadSource source))
            {
                return default;
            }

            float rawPixels = SpreadProjection.HalfAngleToPixels(sample.Degrees, camera);
            // For example, 3.37 px divided by 0.25 is 13.48, which rounds to 13 and gives 3.25 px.
            float pixels = Mathf.Round(rawPixels / OffsetStepPixels) * OffsetStepPixels;
            if (source.LogSamples)
            {
                LogSpreadSample(sample, camera, pixels);
            }
            // The same radius is passed for all three offsets.
            return new DynamicOffsets(pixels, pixels, pixels);
        }

        internal IndicatorFrame GetIndicators()
        {
            RoR2.CharacterBody body = _replacing && _crosshairManager ? GetOwnLiveBody(_crosshairManager) : null;
            if (body == null)
            {
                // With no body, the shared frame is emptied and stamped with this frame. A later
                // SampleIndicators call in the same frame still resamples, because its body
                // differs from the stored null.
                _indicators.Clear();
                _indicatorBody = null;
                _indicatorFrameNumber = Time.frameCount;
                return _indicators;
            }

            return SampleIndicators(body);
        }

        private IndicatorFrame SampleIndicators(CharacterBody body)
        {
            // Resamples only when the frame or the body has changed. The same IndicatorFrame
            // instance is refilled and returned every time, so callers see its contents change
            // between samples.
            if (Time.frameCount != _indicatorFrameNumber || body != _indicatorBody)
            {
                _indicatorFrameNumber = Time.frameCount;
                _indicatorBody = body;
                _indicatorResolver.Sample(body, _indicators);
            }
            return _indicators;
        }

        private void LogSpreadSample(SpreadSample sample, Camera camera, float pixels)
        {
            bool contextChanged = sample.Context != _lastLoggedContext;
            bool precisionChanged = Mathf.Abs(pixels - _lastLoggedPixels) >= OffsetStepPixels;
            // Logs when the context text changes, or when the value has moved by at least one step
            // and the interval since the last log has passed.
            if (!contextChanged && (!precisionChanged || Time.unscaledTime < _nextSpreadLogTime))
            {
                return;
            }

            _lastLoggedContext = sample.Context;
            _lastLoggedPixels = pixels;
            _nextSpreadLogTime = Time.unscaledTime + SpreadLogInterval;
            Plugin.Log.LogDebug(
                "[Spread] " + sample.Context + ": " + sample.Kind + " envelope " + sample.Degrees.ToString("0.###") + " deg, " +
                "vertical FOV " + camera.fieldOfView.ToString("0.#") + ", camera " + camera.pixelWidth + "x" + camera.pixelHeight + " -> " +
                "projected spread radius " + pixels.ToString("0.##") + " px.");
        }

        /// <summary>
        /// A usable crosshair belongs to a live local-user body. Override postures, spectators
        /// without a local user, and non-viewers are left to vanilla logic.
        /// </summary>
        private static CharacterBody GetOwnLiveBody(CrosshairManager manager)
        {
            CameraRigController rig = manager.cameraRigController;
            if (!rig || rig.hasOverride)
            {
                return null;
            }
            LocalUser user = rig.localUserViewer;
            CharacterBody body = rig.targetBody;
            if (user == null || !body || user.cachedBodyObject != body.gameObject)
            {
                return null;
            }
            if (!body.healthComponent || !body.healthComponent.alive)
            {
                return null;
            }
            return body;
        }

        private void SetReplacing(bool replacing, RoR2.CharacterBody body)
        {
            // Only transitions are logged. The body is dereferenced only when turning on, and
            // OnPickCrosshair passes true only when a replacement was chosen, which requires a
            // non-null body.
            if (replacing == _replacing)
            {
                return;
            }
            _replacing = replacing;
            Plugin.Log.LogDebug(replacing
                ? "Custom crosshair active for " + body.GetDisplayName() + " (" + body.name + ")."
                : "Custom crosshair released; vanilla crosshair logic in control.");
        }
    }
}
