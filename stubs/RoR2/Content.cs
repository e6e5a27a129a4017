// Stand-in for Risk of Rain 2's content: crosshair prefabs, survivor bodies and skills built in code,
// registered where the game serves them, and the spawn of the local player's survivor.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2;

/// <summary>
/// Unlike the game, which ships its crosshairs and bodies as assets loaded by address, this stub
/// builds each one in code. They get only the components, sprite positions, stock pips and skills
/// set below.
/// </summary>
public static class StandInContent
{
    private const string Standard = "RoR2/Base/UI/StandardCrosshair.prefab";

    // Crosshair prefabs: address, the skill whose stock its pips show, how many pips, and whether it carries large art.
    private static readonly (string Address, SkillSlot Slot, int Pips, bool LargeArt)[] Crosshairs =
    {
        (Standard, SkillSlot.None, 0, false),
        ("RoR2/Base/UI/BadCrosshair.prefab", SkillSlot.None, 0, false),
        ("RoR2/Base/Bandit2/Bandit2Crosshair.prefab", SkillSlot.Primary, 4, false),
        ("RoR2/Base/Bandit2/Bandit2CrosshairPrepRevolver.prefab", SkillSlot.None, 0, false),
        ("RoR2/Base/Bandit2/Bandit2CrosshairPrepRevolverFire.prefab", SkillSlot.None, 0, false),
        ("RoR2/Base/Toolbot/ToolbotGrenadeLauncherCrosshair.prefab", SkillSlot.Primary, 4, false),
        ("RoR2/Base/Toolbot/ToolbotDualWieldCrosshair.prefab", SkillSlot.Primary, 4, false),
        ("RoR2/Base/Mage/MageCrosshair.prefab", SkillSlot.Primary, 4, false),
        ("RoR2/Base/Huntress/HuntressSnipeCrosshair.prefab", SkillSlot.Primary, 3, false),
        ("RoR2/Base/Engi/EngiPaintCrosshair.prefab", SkillSlot.Utility, 4, false),
        ("RoR2/DLC1/Railgunner/RailgunnerCrosshair.prefab", SkillSlot.None, 0, true),
        ("RoR2/DLC2/Chef/ChefCrosshair.prefab", SkillSlot.Primary, 2, false),
        ("RoR2/DLC2/FalseSon/FSCrosshair.prefab", SkillSlot.Secondary, 3, false),
        ("RoR2/DLC2/FalseSon/FSStakeCrosshair.prefab", SkillSlot.Secondary, 3, false),
        ("RoR2/DLC3/Drone Tech/DroneTechCrosshair.prefab", SkillSlot.Secondary, 3, false),
        ("RoR2/DLC3/Drone Tech/DroneTechSprintingCrosshair.prefab", SkillSlot.Secondary, 3, false),
        ("RoR2/DLC3/Drone Tech/DroneTechPaintCrosshair.prefab", SkillSlot.Secondary, 3, false),
    };

    // Survivor bodies: name, display name, default crosshair, primary skill state and its stock.
    private static readonly (string Name, string DisplayName, string Crosshair, Type Primary, int Stock)[] Bodies =
    {
        ("CommandoBody", "Commando", Standard, typeof(EntityStates.Commando.CommandoWeapon.FirePistol2), 1),
        ("Bandit2Body", "Bandit", "RoR2/Base/Bandit2/Bandit2Crosshair.prefab", typeof(EntityStates.Bandit2.Weapon.FireShotgun2), 4),
        ("ToolbotBody", "MUL-T", Standard, typeof(EntityStates.Toolbot.FireNailgun), 1),
        ("HuntressBody", "Huntress", Standard, typeof(EntityStates.Huntress.HuntressWeapon.FireSeekingArrow), 1),
        ("EngiBody", "Engineer", Standard, typeof(EntityStates.Engi.EngiWeapon.FireGrenades), 1),
        ("MageBody", "Artificer", "RoR2/Base/Mage/MageCrosshair.prefab", typeof(EntityStates.Mage.Weapon.FireFireBolt), 4),
        ("MercBody", "Mercenary", Standard, null, 1),
        ("TreebotBody", "REX", Standard, typeof(EntityStates.Treebot.Weapon.FireSyringe), 1),
        ("LoaderBody", "Loader", Standard, null, 1),
        ("CrocoBody", "Acrid", Standard, null, 1),
        ("CaptainBody", "Captain", Standard, typeof(EntityStates.Captain.Weapon.ChargeCaptainShotgun), 1),
        ("RailgunnerBody", "Railgunner", "RoR2/DLC1/Railgunner/RailgunnerCrosshair.prefab", typeof(EntityStates.Railgunner.Weapon.FirePistol), 1),
        ("VoidSurvivorBody", "Void Fiend", Standard, typeof(EntityStates.VoidSurvivor.Weapon.FireHandBeam), 1),
        ("SeekerBody", "Seeker", Standard, typeof(EntityStates.Seeker.SpiritPunch), 1),
        ("FalseSonBody", "False Son", "RoR2/DLC2/FalseSon/FSCrosshair.prefab", null, 1),
        ("ChefBody", "CHEF", "RoR2/DLC2/Chef/ChefCrosshair.prefab", typeof(EntityStates.Chef.Dice), 2),
        ("DrifterBody", "Drifter", Standard, null, 1),
        ("DroneTechBody", "Drone Tech", "RoR2/DLC3/Drone Tech/DroneTechCrosshair.prefab", typeof(EntityStates.DroneTech.Weapon.FireNanoPistol), 3),
        ("AcolyteBody", "Acolyte", Standard, null, 1),
        ("Enforcer2Body", "Enforcer", Standard, typeof(EntityStates.Enforcer.FireRiotShotgunShielded), 1),
    };

    private static readonly Dictionary<Type, SkillDef> SkillDefs = new Dictionary<Type, SkillDef>();
    private static Transform _prefabs;

    /// <summary>Builds and registers everything once, as the game does before any mod loads.</summary>
    public static void Load()
    {
        if (_prefabs != null)
            return;
        var holder = new GameObject("GameContent");
        holder.SetActive(false);
        _prefabs = holder.transform;

        var crosshairs = new Dictionary<string, GameObject>();
        foreach ((string address, SkillSlot slot, int pips, bool largeArt) in Crosshairs)
        {
            crosshairs[address] = BuildCrosshair(address, slot, pips, largeArt);
            Addressables.RegisterAsset(address, crosshairs[address]);
        }
        LegacyResourcesAPI.Register("Prefabs/Crosshair/SprintingCrosshair",
            BuildCrosshair("Prefabs/Crosshair/SprintingCrosshair", SkillSlot.None, 0, false));

        // MUL-T's weapons lend their own crosshairs.
        AddToolbotWeapon("Nailgun", typeof(EntityStates.Toolbot.FireNailgun), crosshairs[Standard]);
        AddToolbotWeapon("Rebar Puncher", typeof(EntityStates.Toolbot.FireSpear), crosshairs[Standard]);
        AddToolbotWeapon("Scrap Launcher", typeof(EntityStates.Toolbot.FireGrenadeLauncher),
            crosshairs["RoR2/Base/Toolbot/ToolbotGrenadeLauncherCrosshair.prefab"]);

        foreach ((string name, string displayName, string crosshair, Type primary, int stock) in Bodies)
            BodyCatalog.Register(BuildBody(name, displayName, crosshairs[crosshair], primary, stock));
    }

    /// <summary>The skill that activates the given state: MUL-T's weapons, or a plain skill made once per state.</summary>
    public static SkillDef SkillDefFor(Type activationState)
    {
        if (!SkillDefs.TryGetValue(activationState, out SkillDef skill))
        {
            skill = new SkillDef { skillName = activationState.Name, activationState = new EntityStates.SerializableEntityStateType(activationState) };
            SkillDefs[activationState] = skill;
        }
        return skill;
    }

    /// <summary>Spawns the local player's survivor with its camera rig and HUD; returns the HUD.</summary>
    public static HUD SpawnPlayer(string bodyName)
    {
        GameObject prefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException($"No body named '{bodyName}'.");
        GameObject bodyObject = Object.Instantiate(prefab, null);
        bodyObject.name = bodyName;

        var cameraObject = new GameObject("Main Camera");
        var rig = cameraObject.AddComponent<CameraRigController>();
        rig.sceneCam = cameraObject.AddComponent<Camera>();
        rig.localUserViewer = new LocalUser { cachedBodyObject = bodyObject };
        rig.targetBody = bodyObject.GetComponent<CharacterBody>();

        var hud = new GameObject("HUDSimple", typeof(RectTransform)).AddComponent<HUD>();
        hud.GetComponent<CrosshairManager>().cameraRigController = rig;
        return hud;
    }

    private static void AddToolbotWeapon(string name, Type state, GameObject crosshair)
        => SkillDefs[state] = new ToolbotWeaponSkillDef
        {
            skillName = name,
            activationState = new EntityStates.SerializableEntityStateType(state),
            crosshairPrefab = crosshair,
        };

    // A root with CrosshairController and HudElement, four spread-art images, stock pips off the center,
    // and optionally a stretched art piece.
    private static GameObject BuildCrosshair(string address, SkillSlot slot, int pips, bool largeArt)
    {
        string name = address.Substring(address.LastIndexOf('/') + 1).Replace(".prefab", "");
        var root = new GameObject(name, typeof(RectTransform), typeof(CrosshairController), typeof(HudElement));
        root.transform.SetParent(_prefabs, false);
        var controller = root.GetComponent<CrosshairController>();
        controller.maxSpreadAngle = 5f;

        var spread = new List<CrosshairController.SpritePosition>();
        foreach ((string arm, Vector2 at) in new[] { ("Left", new Vector2(-16f, 0f)), ("Right", new Vector2(16f, 0f)), ("Up", new Vector2(0f, 16f)), ("Down", new Vector2(0f, -16f)) })
            spread.Add(new CrosshairController.SpritePosition { target = Art(root, arm, at, new Vector2(4f, 4f)) });
        controller.spriteSpreadPositions = spread.ToArray();

        var displays = new List<CrosshairController.SkillStockSpriteDisplay>();
        for (int i = 0; i < pips; i++)
        {
            RectTransform pip = Art(root, "Stock" + (i + 1), new Vector2(-12f + 8f * i, -32f), new Vector2(4f, 4f));
            displays.Add(new CrosshairController.SkillStockSpriteDisplay { target = pip.gameObject, skillSlot = slot, minimumStockCountToBeValid = i + 1 });
        }
        controller.skillStockSpriteDisplays = displays.ToArray();

        if (largeArt)
        {
            RectTransform scope = Art(root, "ScopeOverlay", Vector2.zero, Vector2.zero);
            scope.anchorMin = Vector2.zero;
            scope.anchorMax = Vector2.one;
        }
        return root;
    }

    private static RectTransform Art(GameObject root, string name, Vector2 position, Vector2 size)
    {
        var art = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        var rect = (RectTransform)art.transform;
        rect.SetParent(root.transform, false);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    private static GameObject BuildBody(string name, string displayName, GameObject crosshair, Type primary, int stock)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(_prefabs, false);
        var body = prefab.AddComponent<CharacterBody>();
        body.displayName = displayName;
        body.defaultCrosshairPrefab = crosshair;
        body.spreadBloomCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 5f));
        body.spreadBloomDecayTime = 0.45f;
        prefab.AddComponent<HealthComponent>();
        if (name == "ChefBody")
            prefab.AddComponent<ChefController>();

        var locator = prefab.AddComponent<SkillLocator>();
        locator.primary = Skill(prefab, "Primary", primary, stock);
        locator.secondary = Skill(prefab, "Secondary", null, 1);
        locator.utility = Skill(prefab, "Utility", null, 1);
        locator.special = Skill(prefab, "Special", null, 1);
        foreach (string machine in new[] { "Body", "Weapon" })
            prefab.AddComponent<EntityStateMachine>().customName = machine;
        return prefab;
    }

    private static GenericSkill Skill(GameObject body, string name, Type state, int stock)
    {
        var skill = body.AddComponent<GenericSkill>();
        skill.skillName = name;
        skill.skillDef = state != null ? SkillDefFor(state) : null;
        skill.stock = skill.maxStock = stock;
        return skill;
    }
}
