/*
 * Turns a game crosshair prefab, loaded by address through Addressables, into a modded crosshair:
 * a named clone under a holder with a procedural layer tree and a ProceduralCrosshairView. Every
 * builder starts with Clone, which insists on CrosshairController and HudElement. Each one then
 * reduces the vanilla art differently and finishes with AddProceduralCrosshair. BuildStandard
 * hides everything, BuildStockPreserving keeps only off-center stock displays and optional spread
 * art, and BuildOverlay keeps the tree but drops spread and remap art. IsPureReticle inspects a
 * prefab and reports anything beyond plain presentation. CreateRect and CreateImage are the shared
 * helpers the layer classes use to build their objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Builds the procedural crosshair tree from a cloned game crosshair prefab.
    ///
    /// The clone keeps its CrosshairController and HudElement; the vanilla art pieces
    /// are hidden and the procedural layers are added as a child.
    /// </summary>
    internal static class CrosshairPrefabFactory
    {
        /// <summary>
        /// Matched against the exact runtime type, so a subclass of one of these types is not
        /// recognised and is reported by IsPureReticle.
        /// </summary>
        private static readonly HashSet<Type> PresentationTypes = new HashSet<Type>
        {
            typeof(Image),
            typeof(RawImage),
            typeof(HudElement),
            typeof(CrosshairController),
            typeof(AspectRatioFitter),
            typeof(LayoutElement),
            typeof(ContentSizeFitter),
            typeof(HorizontalLayoutGroup),
            typeof(VerticalLayoutGroup),
            typeof(GridLayoutGroup),
            typeof(Shadow),
            typeof(Outline)
        };

        // Presentation components outside the Image/RawImage/layout family, matched by name.
        private static readonly HashSet<string> PresentationTypeNames = new HashSet<string>
        {
            "ObjectScaleCurve",
            "RotateAroundAxis"
        };

        // Graphics sized beyond this many units count as large art.
        private const float LargeArtUnits = 300f;

        /// <summary>
        /// Set when the indicator layer failed to build, so the game's stock
        /// indicators were kept.
        /// </summary>
        internal static bool IndicatorsUnavailable { get; private set; }

        /// <summary>
        /// These names are written when the tree is built and looked up again with Find when layers
        /// bind, so build and bind must use the same constant.
        /// </summary>
        internal const string ProceduralRootName = "ProceduralCrosshair";
        internal const string CircleLayerName = "Circle";
        internal const string OuterBarsLayerName = "OuterBars";
        internal const string InnerBarsLayerName = "InnerBars";
        // The game's stock indicator layout reproduced as code — see IndicatorLayer.
        internal const string IndicatorLayerName = "Indicators";
        internal const string CenterDotLayerName = "CenterDot";

        /// <summary>
        /// onLoaded receives null when the load fails or yields no object, so every caller has to
        /// handle a null prefab.
        /// </summary>
        internal static void LoadAsync(string address, Action<GameObject> onLoaded) =>
            Addressables.LoadAssetAsync<GameObject>(address).Completed += op =>
            {
                if (op.Status != AsyncOperationStatus.Succeeded || op.Result == null)
                {
                    Plugin.Log.LogError($"Could not load '{address}': {op.OperationException}");
                    onLoaded(null);
                    return;
                }

                onLoaded(op.Result);
            };

        internal static GameObject BuildStandard(GameObject standardCrosshair, Transform holder)
        {
            // Clone throws if the prefab lacks CrosshairController or HudElement; nothing below
            // runs in that case.
            GameObject clone = Clone(standardCrosshair, holder, "RoR2CustomCrosshair", out CrosshairController controller);
            Plugin.Log.LogDebug(
                "StandardCrosshair components: " +
                string.Join(", ", clone.GetComponents<Component>().Select(c => c.GetType().Name)));

            // Emptying all three arrays leaves the controller with no references to the vanilla
            // pieces that are hidden below.
            controller.spriteSpreadPositions = Array.Empty<CrosshairController.SpritePosition>();
            controller.skillStockSpriteDisplays = Array.Empty<CrosshairController.SkillStockSpriteDisplay>();
            controller.remapSprites = Array.Empty<RawImage>();

            // With an empty keep set, every descendant is deactivated and only the root stays
            // active, with its own graphics disabled.
            HideVanillaVisuals(clone, new HashSet<Transform>());
            // This must come after HideVanillaVisuals; otherwise the new procedural tree would be
            // deactivated along with the vanilla children.
            AddProceduralCrosshair(clone);
            return clone;
        }

        internal static GameObject BuildStockPreserving(
            GameObject vanillaCrosshair,
            Transform holder,
            bool keepSpreadArt = false,
            bool keepCounts = true)
        {
            // keepSpreadArt takes priority. true gives "_ChargeDisplay" whatever keepCounts is,
            // false with keepCounts gives an empty suffix, and false without keepCounts gives
            // "_CountSuperseded".
            string suffix = keepSpreadArt
                ? "_ChargeDisplay"
                : keepCounts ? "" : "_CountSuperseded";

            GameObject clone = Clone(
                vanillaCrosshair,
                holder,
                $"RoR2CustomCrosshair_{vanillaCrosshair.name}{suffix}",
                out CrosshairController controller);

            Transform cloneRoot = clone.transform;
            List<CrosshairController.SkillStockSpriteDisplay> keptDisplays =
                new List<CrosshairController.SkillStockSpriteDisplay>();
            foreach (CrosshairController.SkillStockSpriteDisplay display in controller.skillStockSpriteDisplays ?? Array.Empty<CrosshairController.SkillStockSpriteDisplay>())
            {
                // A display survives only if its target exists and is not at the clone's center.
                // Count displays are kept only when keepCounts is set, so centered displays are
                // always dropped.
                if (display.target != null && !IsAtCenter(cloneRoot, display.target.transform))
                {
                    if (keepCounts || !IsCountDisplay(display))
                    {
                        keptDisplays.Add(display);
                    }
                }
            }

            List<CrosshairController.SpritePosition> keptSpread = new List<CrosshairController.SpritePosition>();
            if (keepSpreadArt)
            {
                foreach (CrosshairController.SpritePosition spread in controller.spriteSpreadPositions ?? Array.Empty<CrosshairController.SpritePosition>())
                {
                    if (spread.target != null)
                    {
                        keptSpread.Add(spread);
                    }
                }
            }

            // If nothing qualifies, the clone is destroyed and null is returned, which callers
            // must check.
            if (keptDisplays.Count == 0 && keptSpread.Count == 0)
            {
                UnityEngine.Object.Destroy(clone);
                return null;
            }

            controller.spriteSpreadPositions = keptSpread.ToArray();
            controller.remapSprites = Array.Empty<RawImage>();
            controller.skillStockSpriteDisplays = keptDisplays.ToArray();

            // Hide everything not on the path from the clone root to a kept group.
            HashSet<Transform> keep = new HashSet<Transform>();
            // The keep set holds each kept target's whole subtree, including inactive objects,
            // plus every ancestor up to but not including the root. Without the ancestors,
            // deactivating a parent would hide a kept child.
            foreach (Transform kept in keptDisplays.Select(d => d.target.transform).Concat(keptSpread.Select(s => s.target)))
            {
                keep.UnionWith(kept.gameObject.GetComponentsInChildren<Transform>(true));
                for (Transform t = kept; t != null && t != cloneRoot; t = t.parent)
                {
                    keep.Add(t);
                }
            }

            // Hiding runs only after the controller arrays are rebuilt, so both agree on what
            // remains.
            HideVanillaVisuals(clone, keep);
            AddProceduralCrosshair(clone);

            Plugin.Log.LogDebug(
                $"{vanillaCrosshair.name}{suffix}: keeping vanilla stock displays [{string.Join(", ", keptDisplays.Select(d => d.target.name))}]" +
                (keepSpreadArt ? $" and charge-display art [{string.Join(", ", keptSpread.Select(s => s.target.name))}]" : "; spread artwork removed") + ".");
            return clone;
        }

        /// <summary>
        /// True when the prefab holds nothing beyond plain reticle presentation — no
        /// skill-stock displays, no other behaviour, no large or stretched art outside
        /// the spread pieces. <paramref name="extra"/> lists what was found otherwise.
        /// </summary>
        internal static bool IsPureReticle(GameObject vanilla, out string extra)
        {
            // notes collects every reason the prefab is not pure. An empty list means the prefab
            // is a plain reticle.
            List<string> notes = new List<string>();

            // If the component is missing, controller is null here, which the spread check below
            // relies on.
            if (vanilla.TryGetComponent(out CrosshairController controller))
            {
                CrosshairController.SkillStockSpriteDisplay[] displays = controller.skillStockSpriteDisplays;
                if (displays != null && displays.Length > 0)
                {
                    notes.Add($"{displays.Length} skill-stock display(s)");
                }
            }

            // Every MonoBehaviour in the tree, including inactive ones, whose exact type is in
            // neither set is reported. Null entries are skipped.
            foreach (MonoBehaviour component in vanilla.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (component != null
                    && !PresentationTypes.Contains(component.GetType())
                    && !PresentationTypeNames.Contains(component.GetType().Name))
                {
                    notes.Add($"{component.GetType().Name} on '{component.name}'");
                }
            }

            // Spread pieces are exempt from the large-art check.
            HashSet<Transform> spread = new HashSet<Transform>();
            if (controller != null)
            {
                foreach (CrosshairController.SpritePosition position in controller.spriteSpreadPositions ?? Array.Empty<CrosshairController.SpritePosition>())
                {
                    if (position.target)
                    {
                        spread.Add(position.target);
                    }
                }
            }

            // A graphic counts as large art when its anchors are stretched or either size exceeds
            // LargeArtUnits. For example, sizeDelta (320, 40) is reported while (120, 120) is not,
            // and spread targets are never checked.
            foreach (Graphic graphic in vanilla.GetComponentsInChildren<Graphic>(true))
            {
                RectTransform rect = graphic.rectTransform;
                if (spread.Contains(rect))
                {
                    continue;
                }

                if (rect.anchorMin != rect.anchorMax
                    || Mathf.Abs(rect.sizeDelta.x) > LargeArtUnits
                    || Mathf.Abs(rect.sizeDelta.y) > LargeArtUnits)
                {
                    notes.Add($"large art '{graphic.name}'");
                }
            }

            // Distinct only merges repeated text in extra. Purity depends solely on whether any
            // note was added, and extra is empty when the prefab is pure.
            extra = string.Join(", ", notes.Distinct());
            return notes.Count == 0;
        }

        internal static GameObject BuildOverlay(GameObject vanillaCrosshair, Transform holder, bool stripCounts = false)
        {
            // Keeps the vanilla tree, minus spread art, remap sprites and optionally
            // the count displays.
            string suffix = stripCounts ? "_CountSuperseded" : "";

            GameObject clone = Clone(
                vanillaCrosshair,
                holder,
                $"RoR2CustomCrosshair_{vanillaCrosshair.name}{suffix}",
                out CrosshairController controller);

            // Count displays are deactivated and removed from the controller. Displays with a null
            // target are also dropped from the rebuilt array, because of the continue.
            if (stripCounts)
            {
                // Only the count displays go; the other displays stay on the art.
                List<CrosshairController.SkillStockSpriteDisplay> keptDisplays =
                    new List<CrosshairController.SkillStockSpriteDisplay>();
                foreach (CrosshairController.SkillStockSpriteDisplay display in controller.skillStockSpriteDisplays ?? Array.Empty<CrosshairController.SkillStockSpriteDisplay>())
                {
                    if (display.target == null)
                    {
                        continue;
                    }

                    if (IsCountDisplay(display))
                    {
                        display.target.SetActive(false);
                    }
                    else
                    {
                        keptDisplays.Add(display);
                    }
                }

                controller.skillStockSpriteDisplays = keptDisplays.ToArray();
            }

            // Hide every spread position before the controller forgets them.
            foreach (CrosshairController.SpritePosition position in controller.spriteSpreadPositions ?? Array.Empty<CrosshairController.SpritePosition>())
            {
                if (position.target)
                {
                    position.target.gameObject.SetActive(false);
                }
            }

            // Remap sprites are disabled as components, so their GameObjects and any children stay
            // active.
            foreach (RawImage remap in controller.remapSprites ?? Array.Empty<RawImage>())
            {
                if (remap)
                {
                    remap.enabled = false;
                }
            }

            controller.spriteSpreadPositions = Array.Empty<CrosshairController.SpritePosition>();
            controller.remapSprites = Array.Empty<RawImage>();

            // Graphics on the clone root itself are turned off.
            foreach (Graphic graphic in clone.GetComponents<Graphic>())
            {
                graphic.enabled = false;
            }

            AddProceduralCrosshair(clone);

            return clone;
        }

        /// <summary>Clones the game template and resolves its UI components.</summary>
        private static GameObject Clone(
            GameObject source,
            Transform holder,
            string name,
            out CrosshairController controller)
        {
            // The clone is parented to holder immediately, so a failure must destroy it to avoid
            // leaving an orphan there.
            GameObject clone = UnityEngine.Object.Instantiate(source, holder);
            clone.name = name;
            // Both components are required because the builders reconfigure the controller, and
            // the clone keeps the HudElement.
            if (!clone.TryGetComponent(out controller) || !clone.TryGetComponent<HudElement>(out _))
            {
                UnityEngine.Object.Destroy(clone);
                throw new InvalidOperationException(
                    $"{source.name} no longer has CrosshairController + HudElement.");
            }

            return clone;
        }

        /// <summary>
        /// Any display needing at least one stock is treated as a count display; a threshold of 0
        /// or below is not.
        /// </summary>
        private static bool IsCountDisplay(CrosshairController.SkillStockSpriteDisplay display) =>
            display.minimumStockCountToBeValid >= 1;

        /// <summary>
        /// Converts the target's world position into the root's local space and tests for less than
        /// one local unit from the root's origin. For example, an offset of (0.6, 0.6) gives 0.72,
        /// which is below 1 and therefore counts as centered.
        /// </summary>
        private static bool IsAtCenter(Transform root, Transform target) =>
            root.InverseTransformPoint(target.position).sqrMagnitude < 1f;

        private static void HideVanillaVisuals(GameObject template, HashSet<Transform> keep)
        {
            // GetComponentsInChildren returns the root itself as well, which is why the root is
            // excluded. Passing true includes inactive descendants.
            foreach (Transform child in template.GetComponentsInChildren<Transform>(true))
            {
                if (child != template.transform && !keep.Contains(child))
                {
                    child.gameObject.SetActive(false);
                }
            }

            // The root is never deactivated because it hosts the controller and the procedural
            // child, so its own graphics are disabled instead.
            foreach (Graphic graphic in template.GetComponents<Graphic>())
            {
                graphic.enabled = false;
            }
        }

        private static void AddProceduralCrosshair(GameObject template)
        {
            RectTransform root = CreateRect(ProceduralRootName, template.transform);

            // Indicator build failures are contained here so the other layers and the view are
            // still added.
            try
            {
                IndicatorLayer.Build(root, IndicatorLayerName);
            }
            catch (Exception error)
            {
                // The flag is only ever set to true in this class and is never cleared.
                IndicatorsUnavailable = true;

                // Destroy the half-built layer so the clone keeps its stock indicators.
                Transform partial = root.transform.Find(IndicatorLayerName);
                if (partial != null)
                {
                    UnityEngine.Object.Destroy(partial.gameObject);
                }

                Plugin.Log.LogError(
                    $"Could not build indicator layer; vanilla indicators will be kept: {error}");
            }

            // Build order sets sibling order, and Unity UI draws later siblings on top: indicators
            // at the bottom, then circle, outer bars, inner bars and the dot uppermost.
            CircleLayer.Build(root, CircleLayerName);
            // Two separate bar layers, so inner and outer bars are configured independently.
            BarsLayer.Build(root, OuterBarsLayerName);
            BarsLayer.Build(root, InnerBarsLayerName);
            CenterDotLayer.Build(root, CenterDotLayerName);

            // The view is added only after the whole layer tree exists under the template.
            template.AddComponent<ProceduralCrosshairView>();
        }

        internal static RectTransform CreateRect(string name, Transform parent)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            // Passing false keeps the local values set below, rather than preserving a world
            // position under the new parent.
            rect.SetParent(parent, false);
            // Centered anchors and pivot with zero size and position make the rect a point at the
            // parent's center, so children are placed relative to that center.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>An invisible raycast-disabled image.</summary>
        internal static void CreateImage(string name, Transform parent)
        {
            // The image is added disabled, clear, and excluded from raycasts and masking, so it
            // draws nothing and blocks no input until a layer enables it.
            RectTransform rect = CreateRect(name, parent);
            rect.gameObject.AddComponent<CanvasRenderer>();
            Image image = rect.gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            image.maskable = false;
            image.color = Color.clear;
            image.enabled = false;
        }
    }
}
