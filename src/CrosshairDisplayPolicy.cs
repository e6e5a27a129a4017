/*
 * Decides, each time the game picks a crosshair prefab for a body, which prebuilt template
 * replaces it; null keeps the vanilla one. Initialize starts asynchronous loads of the standard
 * crosshair and the listed prefabs and counts them in _pendingLoads. ChooseTemplate returns null
 * until all of them have called back and the standard template exists. It tries a charge display
 * first, maps generic sprint and skill-lent crosshairs back to the body's weapon crosshair, then
 * lets TemplateFor pick a count-superseded, stock-preserving or classified template. Built
 * templates are cached per vanilla prefab in static dictionaries that Shutdown clears.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using EntityStates.Chef;
using EntityStates.FalseSon;
using EntityStates.Loader;
using EntityStates.Mage.Weapon;
using EntityStates.Seeker;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2CustomCrosshair;

/// <summary>
/// Which crosshair template replaces what the game picked — one source of truth used by
/// every per-frame path. Templates are cached per vanilla prefab.
/// </summary>
internal static class CrosshairDisplayPolicy
{
    /// <summary>
    /// Loaded through CrosshairPrefabFactory.LoadAsync by address; its template is the fallback for
    /// null or pure-reticle prefabs.
    /// </summary>
    private const string StandardCrosshairAddress = "RoR2/Base/UI/StandardCrosshair.prefab";
    /// <summary>
    /// Loaded lazily and synchronously through LegacyResourcesAPI by GetGenericSprintCrosshair, and
    /// not counted in _pendingLoads.
    /// </summary>
    private const string GenericSprintCrosshairPath = "Prefabs/Crosshair/SprintingCrosshair";

    // Prefabs whose ammo displays are kept in a stock-preserving template.
    private static readonly string[] StockPreservingAddresses =
    {
        "RoR2/Base/Bandit2/Bandit2Crosshair.prefab",
        "RoR2/Base/Toolbot/ToolbotGrenadeLauncherCrosshair.prefab",
        "RoR2/Base/Toolbot/ToolbotDualWieldCrosshair.prefab",
        "RoR2/Base/Mage/MageCrosshair.prefab",
        "RoR2/Base/Huntress/HuntressSnipeCrosshair.prefab",
    };

    // Prefabs whose count pips the Count Indicator supersedes. Always: superseded even when
    // no count is currently shown.
    private static readonly (string Address, bool Always)[] CountSupersededAddresses =
    {
        ("RoR2/Base/Toolbot/ToolbotGrenadeLauncherCrosshair.prefab", true),
        ("RoR2/Base/Toolbot/ToolbotDualWieldCrosshair.prefab", true),
        ("RoR2/Base/Bandit2/Bandit2Crosshair.prefab", false),
        ("RoR2/Base/Mage/MageCrosshair.prefab", false),
        ("RoR2/Base/Huntress/HuntressSnipeCrosshair.prefab", false),
        ("RoR2/Base/Engi/EngiPaintCrosshair.prefab", false),
        ("RoR2/DLC2/Chef/ChefCrosshair.prefab", false),
        ("RoR2/DLC2/FalseSon/FSCrosshair.prefab", false),
        ("RoR2/DLC2/FalseSon/FSStakeCrosshair.prefab", false),
        ("RoR2/DLC3/Drone Tech/DroneTechCrosshair.prefab", false),
        ("RoR2/DLC3/Drone Tech/DroneTechSprintingCrosshair.prefab", false),
        ("RoR2/DLC3/Drone Tech/DroneTechPaintCrosshair.prefab", false),
    };

    /// <summary>
    /// Maps each loaded prefab to its Always flag; filled only for addresses that loaded.
    /// </summary>
    private static readonly Dictionary<GameObject, bool> SupersededByCount
        = new Dictionary<GameObject, bool>();
    /// <summary>
    /// Built count-superseded templates per prefab; a failed build is stored as null so it is not
    /// retried every frame.
    /// </summary>
    private static readonly Dictionary<GameObject, GameObject> CountSuperseded
        = new Dictionary<GameObject, GameObject>();

    // Body, state machine and state type during which a charge display is shown.
    private static readonly BodyStateMachine WeaponMachine = new BodyStateMachine("Weapon");
    private static readonly BodyStateMachine BodyMachine = new BodyStateMachine("Body");
    /// <summary>
    /// Matched by body name and by the current state of the given machine; IsInstanceOfType also
    /// accepts subclasses of the listed state type.
    /// </summary>
    private static readonly (string BodyName, BodyStateMachine Machine, Type StateType)[] ChargeDisplayContexts =
    {
        ("MageBody", WeaponMachine, typeof(BaseChargeBombState)),
        ("LoaderBody", WeaponMachine, typeof(BaseChargeFist)),
        ("SeekerBody", WeaponMachine, typeof(BaseChargePalmBlast)),
        ("FalseSonBody", WeaponMachine, typeof(ClubSwing3)),
        ("FalseSonBody", WeaponMachine, typeof(LaserFather)),
        // Roly-Poly runs on the Body state machine.
        ("ChefBody", BodyMachine, typeof(RolyPoly)),
    };
    // Crosshairs a skill lends to a body: (address, owner body — null means any body).
    private static readonly (string Address, string BodyName)[] CosmeticSkillCrosshairAddresses =
    {
        ("RoR2/Base/Bandit2/Bandit2CrosshairPrepRevolver.prefab", null),
        ("RoR2/Base/Bandit2/Bandit2CrosshairPrepRevolverFire.prefab", null),
        ("RoR2/Base/UI/BadCrosshair.prefab", "ToolbotBody"),
    };

    /// <summary>
    /// A null value records a failed build; TemplateFor then returns null and the vanilla crosshair
    /// is kept instead of an overlay being built.
    /// </summary>
    private static readonly Dictionary<GameObject, GameObject> StockPreserving = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Values may be the shared standard template, or null for a failed overlay.
    /// </summary>
    private static readonly Dictionary<GameObject, GameObject> Classified = new Dictionary<GameObject, GameObject>();
    private static readonly Dictionary<GameObject, GameObject> ChargeDisplays = new Dictionary<GameObject, GameObject>();
    private static readonly Dictionary<GameObject, string> CosmeticSkillCrosshairs = new Dictionary<GameObject, string>();
    /// <summary>
    /// Maps a body name to its catalog index; a name that resolved to None is looked up again on
    /// the next call.
    /// </summary>
    private static readonly Dictionary<string, BodyIndex> BodyIndices = new Dictionary<string, BodyIndex>();

    private static Transform _holder;
    private static GameObject _standardTemplate;
    private static GameObject _genericSprintCrosshair;  // Prefabs/Crosshair/SprintingCrosshair — compared by reference
    /// <summary>
    /// Separates not-yet-tried from tried-and-failed, since a failed load leaves the prefab null.
    /// </summary>
    private static bool _genericSprintCrosshairLoaded;

    private static int _pendingLoads;

    internal static bool IsReady => _pendingLoads == 0 && _standardTemplate != null;

    internal static void Initialize(Transform holder)
    {
        _holder = holder;
        // One load for the standard crosshair plus one per listed address, 1 + 5 + 12 + 3 = 21.
        // Each callback below decrements once, even when its prefab came back null, so a failed
        // load does not keep IsReady false.
        _pendingLoads = 1 + StockPreservingAddresses.Length + CountSupersededAddresses.Length
            + CosmeticSkillCrosshairAddresses.Length;

        CrosshairPrefabFactory.LoadAsync(StandardCrosshairAddress, standard =>
        {
            // When the template can't be built, _standardTemplate stays null and every
            // path below falls back to vanilla crosshairs.
            _standardTemplate = Build(standard, s => CrosshairPrefabFactory.BuildStandard(s, holder));
            if (_standardTemplate != null)
            {
                Plugin.Log.LogInfo("Crosshair template ready.");
            }
            else
            {
                Plugin.Log.LogError("Crosshair template unavailable; vanilla crosshairs will be used.");
            }
            _pendingLoads--;
        });

        foreach (string address in StockPreservingAddresses)
        {
            CrosshairPrefabFactory.LoadAsync(address, vanilla =>
            {
                if (vanilla != null)
                {
                    GameObject template = Build(vanilla,
                        v => CrosshairPrefabFactory.BuildStockPreserving(v, holder, false, true));
                    // Stored even when null, so the prefab keeps its vanilla crosshair rather than
                    // falling through to ClassifiedTemplate.
                    StockPreserving[vanilla] = template;
                    if (template == null)
                    {
                        Plugin.Log.LogWarning($"{vanilla.name}: ammo displays could not be preserved; its vanilla crosshair will be kept.");
                    }
                }
                _pendingLoads--;
            });
        }

        foreach ((string address, bool always) in CountSupersededAddresses)
        {
            CrosshairPrefabFactory.LoadAsync(address, vanilla =>
            {
                if (vanilla != null)
                {
                    // Keyed by the loaded object, since TemplateFor looks up the picked prefab by
                    // reference.
                    SupersededByCount[vanilla] = always;
                }
                _pendingLoads--;
            });
        }

        foreach ((string address, string bodyName) in CosmeticSkillCrosshairAddresses)
        {
            CrosshairPrefabFactory.LoadAsync(address, prefab =>
            {
                if (prefab != null)
                {
                    CosmeticSkillCrosshairs[prefab] = bodyName;
                }
                _pendingLoads--;
            });
        }
    }

    // Game context reset — the holder was destroyed with it, so every cached prefab dies too.
    internal static void Shutdown()
    {
        // The templates were destroyed with the holder. Nulling the template makes IsReady false,
        // and nulling _holder makes Build return null until Initialize runs again.
        _standardTemplate = null;
        StockPreserving.Clear();
        SupersededByCount.Clear();
        CountSuperseded.Clear();
        Classified.Clear();
        ChargeDisplays.Clear();
        CosmeticSkillCrosshairs.Clear();
        BodyIndices.Clear();
        _holder = null;
    }

    // The template replacing the picked crosshair; null keeps the vanilla one.
    internal static GameObject ChooseTemplate(CharacterBody body, GameObject picked, IndicatorFrame indicators)
    {
        // Null keeps vanilla until every load has finished and the standard template exists, and
        // also for a null pick.
        if (!IsReady || picked == null)
        {
            return null;
        }

        // A count or progress counts as shown only when the factory's indicators are available,
        // that indicator is enabled in config and this frame's IndicatorFrame has one.
        bool countShown = !CrosshairPrefabFactory.IndicatorsUnavailable
            && CrosshairConfig.CountIndicator.Enabled.Value && indicators.AnyCount;
        bool progressShown = !CrosshairPrefabFactory.IndicatorsUnavailable
            && CrosshairConfig.ProgressBar.Enabled.Value && indicators.AnyProgress;

        // Charge displays are checked first, unless the Progress Bar already shows the charge.
        if (!progressShown && IsChargeDisplayContext(body))
        {
            // A failed charge build is null and falls through to the normal choice below.
            GameObject display = ChargeDisplayFor(picked);
            if (display != null)
            {
                return display;
            }
        }

        if (IsGenericSprintCrosshair(body, picked) || IsCosmeticSkillCrosshair(body, picked))
        {
            // Sprint and lent crosshairs are mapped back to the body's own weapon crosshair: the
            // Toolbot primary's prefab if any, else the body default. A null default gives the
            // standard template.
            return TemplateFor(ActiveWeaponCrosshair(body) ?? body.defaultCrosshairPrefab, countShown);
        }

        return TemplateFor(picked, countShown);
    }

    private static GameObject TemplateFor(GameObject vanilla, bool countShown)
    {
        if (vanilla == null)
        {
            return _standardTemplate;
        }
        // Example: ToolbotDualWieldCrosshair has Always set, so it gets the count-superseded
        // template whenever the Count Indicator is enabled and available, even with no count
        // shown. Bandit2Crosshair also needs countShown.
        if (SupersededByCount.TryGetValue(vanilla, out bool always)
            && (countShown || always) && CrosshairConfig.CountIndicator.Enabled.Value
            && !CrosshairPrefabFactory.IndicatorsUnavailable)
        {
            return CountSupersededTemplate(vanilla);
        }
        // Reached when count supersession does not apply; a stored null returns null and keeps
        // vanilla.
        if (StockPreserving.TryGetValue(vanilla, out GameObject template))
        {
            return template;
        }
        return ClassifiedTemplate(vanilla);
    }

    private static GameObject ClassifiedTemplate(GameObject vanilla)
    {
        if (Classified.TryGetValue(vanilla, out GameObject cached))
        {
            return cached;
        }

        GameObject built;
        // suspect is used only in the log messages of the overlay branch.
        if (CrosshairPrefabFactory.IsPureReticle(vanilla, out string suspect))
        {
            // A prefab that is nothing but a reticle is replaced by the standard template.
            built = _standardTemplate;
        }
        else
        {
            built = Build(vanilla, v => CrosshairPrefabFactory.BuildOverlay(v, _holder, false));
            Plugin.Log.LogInfo(built != null
                ? $"{vanilla.name} carries {suspect}; custom reticle overlaid, its spread art removed, everything else kept."
                : $"{vanilla.name} carries {suspect}; overlay could not be built, vanilla crosshair kept.");
        }
        // Cached including null, so each vanilla prefab is classified and built at most once until
        // Shutdown.
        Classified[vanilla] = built;
        return built;
    }

    // The count-superseded template for a prefab (priority: superseded build → stock-preserving
    // template → classified fallback).
    private static GameObject CountSupersededTemplate(GameObject vanilla)
    {
        if (!CountSuperseded.TryGetValue(vanilla, out GameObject template))
        {
            // Prefabs with a stock-preserving entry, even a null one, get a stock-preserving build
            // that falls back to the standard template; all others get an overlay build.
            template = StockPreserving.ContainsKey(vanilla)
                ? Build(vanilla, v => CrosshairPrefabFactory.BuildStockPreserving(v, _holder, false, false))
                    ?? _standardTemplate
                : Build(vanilla, v => CrosshairPrefabFactory.BuildOverlay(v, _holder, true));
            // Cached including null, so a failed build is attempted only once.
            CountSuperseded[vanilla] = template;
            Plugin.Log.LogDebug(template != null
                ? $"{vanilla.name}: count pips superseded by the Count Indicator ({template.name})."
                : $"{vanilla.name}: count-superseded template could not be built; vanilla pips kept.");
        }
        // A null build falls back to the stock-preserving entry, which may itself be null, or else
        // to the classified template.
        return template != null
            ? template
            : (StockPreserving.TryGetValue(vanilla, out GameObject stock) ? stock : ClassifiedTemplate(vanilla));
    }

    private static GameObject ActiveWeaponCrosshair(CharacterBody body)
    {
        // Uses Unity object truthiness, so a missing or destroyed locator or skill counts as
        // absent.
        GenericSkill primary = body.skillLocator ? body.skillLocator.primary : null;
        // Only Toolbot weapon skill defs supply a crosshair prefab here; other bodies get null,
        // and the caller uses their default crosshair.
        if (primary && primary.skillDef is ToolbotWeaponSkillDef toolbotSkill && toolbotSkill.crosshairPrefab)
        {
            return toolbotSkill.crosshairPrefab;
        }
        return null;
    }

    // Lent crosshairs are recognized by identity and, where given, the owning body.
    private static bool IsCosmeticSkillCrosshair(CharacterBody body, GameObject picked)
    {
        return CosmeticSkillCrosshairs.TryGetValue(picked, out string ownerBody)
            && (ownerBody == null || IsBody(body, ownerBody));
    }

    /// <summary>
    /// True while the body is in one of the charge states listed in ChargeDisplayContexts.
    /// </summary>
    private static bool IsChargeDisplayContext(CharacterBody body)
    {
        foreach ((string bodyName, BodyStateMachine machine, Type stateType) in ChargeDisplayContexts)
        {
            // A null from StateOf fails the is-pattern, so that entry does not match.
            if (IsBody(body, bodyName) && machine.StateOf(body) is EntityState state
                && stateType.IsInstanceOfType(state))
            {
                return true;
            }
        }
        return false;
    }

    private static GameObject ChargeDisplayFor(GameObject vanilla)
    {
        if (!ChargeDisplays.TryGetValue(vanilla, out GameObject display))
        {
            display = Build(vanilla,
                v => CrosshairPrefabFactory.BuildStockPreserving(v, _holder, true, true));
            // Stored even when the build failed, so a charge display is built at most once per
            // prefab until Shutdown.
            ChargeDisplays[vanilla] = display;
        }
        return display;
    }

    private static bool IsBody(CharacterBody body, string bodyName)
    {
        // Re-resolves names never seen before and names cached as None.
        if (!BodyIndices.TryGetValue(bodyName, out BodyIndex index) || index == BodyIndex.None)
        {
            index = BodyCatalog.FindBodyIndex(bodyName);
            BodyIndices[bodyName] = index;
        }
        // A name the catalog doesn't know never matches any body.
        return index != BodyIndex.None && body.bodyIndex == index;
    }

    private static GameObject Build(GameObject source, Func<GameObject, GameObject> build)
    {
        // Null after Shutdown or before Initialize, so no templates are built without a holder.
        if (source == null || _holder == null)
        {
            return null;
        }
        try
        {
            return build(source);
        }
        catch (Exception e)
        {
            // Any exception from a factory build is logged and turned into null, which callers
            // treat as keeping vanilla or falling back.
            Plugin.Log.LogError($"Could not build crosshair template from {source.name}: {e}");
            return null;
        }
    }

    private static bool IsGenericSprintCrosshair(CharacterBody body, GameObject picked)
    {
        // Only the generic sprint crosshair is replaced: when the body has its own sprint
        // override, isn't sprinting or isn't using a sprint crosshair, the pick is left alone.
        if (!body.isSprinting || !body.useSprintCrosshair || body.sprintCrosshairPrefabOverride)
        {
            return false;
        }
        GameObject generic = GetGenericSprintCrosshair();
        return generic != null && picked == generic;
    }

    private static GameObject GetGenericSprintCrosshair()
    {
        if (!_genericSprintCrosshairLoaded)
        {
            // Set before loading so a failed load is attempted once and warned about only once.
            _genericSprintCrosshairLoaded = true;
            _genericSprintCrosshair = LegacyResourcesAPI.Load<GameObject>(GenericSprintCrosshairPath);
            if (_genericSprintCrosshair == null)
            {
                Plugin.Log.LogWarning($"Could not load '{GenericSprintCrosshairPath}'; the vanilla sprint crosshair will be shown.");
            }
        }
        return _genericSprintCrosshair;
    }
}
