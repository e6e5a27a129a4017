/*
 * Drives the plug-in the way the loader and the game would. The constructor prepares game content
 * and the config folder, then adds the Plugin component. Spawn makes a survivor, and every later
 * call reaches its HUD, camera rig and body through the HUD's CrosshairManager, so Spawn must come
 * first. Skill, State, Lend and Set change skills, states and mod options from short text specs
 * cut by Split. Step advances frames, and the Describe methods render the shown crosshair or the
 * options page as text lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2CustomCrosshair.Example;

/// <summary>Plays BepInEx (loading the plug-in) and the game (a local survivor with its HUD) over the stand-ins.</summary>
public sealed class Host
{
    private readonly GameObject _pluginObject;
    private readonly List<GameObject> _spawned = new List<GameObject>();

    /// <summary>As BepInEx: points the config folder and creates the plug-in, so its Awake runs.</summary>
    public Host(string configDir)
    {
        StandInContent.Load();
        ModSettingsManager.Reset();
        // Set before the Plugin component is added, because BaseUnityPlugin's constructor combines
        // this folder with the plug-in GUID to open its .cfg file, and Path.Combine throws on a
        // null folder.
        Paths.ConfigPath = configDir;
        _pluginObject = new GameObject("BepInEx_Manager");
        _pluginObject.AddComponent<Plugin>();
    }

    public HUD Hud { get; private set; }
    public CharacterBody Body { get; private set; }
    public CameraRigController Rig => Hud.GetComponent<CrosshairManager>().cameraRigController;
    public GameObject Crosshair => Hud.GetComponent<CrosshairManager>().crosshairInstance;
    public ModPage Page => ModSettingsManager.Mods[Plugin.PluginGuid];

    /// <summary>As the game: the local player's survivor with its camera rig and HUD.</summary>
    public CharacterBody Spawn(string bodyName)
    {
        // Hud is assigned first because Rig reads the camera rig through the HUD's
        // CrosshairManager, and Body is then taken from that rig's target.
        Hud = StandInContent.SpawnPlayer(bodyName);
        Body = Rig.targetBody;
        _spawned.AddRange(new[] { Hud.gameObject, Rig.gameObject, Body.gameObject });
        return Body;
    }

    /// <summary>"Slot=StateType[:stock/max]"; Primary2 is MUL-T's second weapon.</summary>
    public GenericSkill Skill(string spec)
    {
        (string slot, string rest) = Split(spec, '=');
        (string state, string stock) = Split(rest, ':');
        // Slot names other than Primary2 must parse as SkillSlot or Enum.Parse throws; None
        // parses, but GetSkill gives null for it, so it falls through to the added skill below.
        GenericSkill skill = slot == "Primary2" ? SecondWeapon() : Body.skillLocator.GetSkill(Enum.Parse<SkillSlot>(slot));
        if (skill == null)
        {
            // A missing slot gets a new GenericSkill named after it; for Primary2 this is the
            // skill that SecondWeapon, and so later State calls, find by that name.
            skill = Body.gameObject.AddComponent<GenericSkill>();
            skill.skillName = slot;
        }
        // SkillDefFor reuses one SkillDef per state type, and MUL-T's weapon states come back as
        // ToolbotWeaponSkillDefs that carry a crosshair.
        skill.skillDef = StandInContent.SkillDefFor(StateType(state));
        // Example: ":2/3" gives stock 2 and maxStock 3; ":2" has no slash, so max is null and both
        // become 2. Without a stock part the skill keeps its counts.
        if (stock != null)
        {
            (string current, string max) = Split(stock, '/');
            skill.stock = int.Parse(current);
            skill.maxStock = int.Parse(max ?? current);
        }
        return skill;
    }

    private GenericSkill SecondWeapon() => Body.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == "Primary2");

    /// <summary>"Machine=StateType[,field=value...]": the fields are configured for the type, then the state is entered.</summary>
    public EntityStates.EntityState State(string spec)
    {
        (string machineName, string rest) = Split(spec, '=');
        Type type = Configure(rest);
        // Bodies from the game content already carry machines named Body and Weapon; any other
        // name gets a new machine added.
        EntityStateMachine machine = EntityStateMachine.FindByCustomName(Body.gameObject, machineName);
        if (machine == null)
        {
            machine = Body.gameObject.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
        }
        machine.state = EntityStateCatalog.InstantiateState(type);
        // Power mode takes its second weapon from the Primary2 skill, so that skill must be made
        // through Skill before this call or primary2Slot stays null.
        if (machine.state is EntityStates.Toolbot.ToolbotDualWieldBase powerMode)
            powerMode.primary2Slot = SecondWeapon();
        return machine.state;
    }

    /// <summary>"Type,field=value,...": fills the game's state configuration table.</summary>
    public static Type Configure(string spec)
    {
        // Example: "FireSpear,maxSpread=2,bulletCount=3" yields FireSpear and two table entries;
        // an unknown type name throws in StateType before any entry is written.
        string[] parts = spec.Split(',');
        Type type = StateType(parts[0]);
        foreach (string assignment in parts.Skip(1))
        {
            (string field, string value) = Split(assignment, '=');
            EntityStateCatalog.Configure(type, field, value);
        }
        return type;
    }

    /// <summary>A crosshair a skill lends the body, by its address.</summary>
    public void Lend(string address)
        => Addressables.LoadAssetAsync<GameObject>(address).Completed += op => Body.lentCrosshairPrefab = op.Result;

    /// <summary>"Section/Key=value", set through its Risk of Options option as a player does in the menu.</summary>
    public void Set(string spec)
    {
        (string path, string value) = Split(spec, '=');
        (string section, string key) = Split(path, '/');
        // The first option whose config entry has this section and key is used; an unknown path
        // throws before any value changes.
        BaseOption option = Page.Options.FirstOrDefault(o => o.Entry.Definition.Section == section && o.Entry.Definition.Key == key)
            ?? throw new ArgumentException($"No option '{path}'.");
        option.SetFromMenu(value);
    }

    public void Step(int frames, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < frames; i++)
            StandInEngine.StepFrame(deltaTime);
    }

    /// <summary>As the game on quit: the plug-in's object goes first, then what the game spawned.</summary>
    public void Quit()
    {
        Object.Destroy(_pluginObject);
        foreach (GameObject spawned in _spawned)
            Object.Destroy(spawned);
    }

    /// <summary>The shown crosshair, then each enabled graphic under it: path, screen pixels, colour.</summary>
    public IEnumerable<string> DescribeCrosshair()
    {
        GameObject crosshair = Crosshair;
        // The UnityEngine.Object truth test is false for a missing or destroyed crosshair, which
        // then prints as none.
        yield return "Crosshair: " + (crosshair ? crosshair.name : "none");
        if (!crosshair)
            yield break;
        foreach (Graphic graphic in crosshair.GetComponentsInChildren<Graphic>().Where(g => g.enabled))
        {
            // PathOf gives the path from the crosshair root, such as "StandardCrosshair/Left";
            // cutting the root name and its slash leaves "Left".
            string path = PathOf(graphic.transform, crosshair.transform).Substring(crosshair.name.Length + 1);
            float scale = graphic.transform.lossyScale.x;
            // Text prints its string and scaled font size, a graphic with a mesh modifier and a
            // rebuilt mesh prints as a ring, and any other graphic prints its screen rectangle and
            // colour.
            if (graphic is TextMeshProUGUI text)
                yield return $"  {path} text \"{text.text}\" size {F(text.fontSize * scale)} {(Color32)text.color}";
            else if (graphic.GetComponent<IMeshModifier>() != null && graphic.rebuiltMesh != null)
                yield return $"  {path} ring {Ring(graphic, scale)}";
            else
                yield return $"  {path} {ScreenRect(graphic.rectTransform)} {(Color32)graphic.color}";
        }
    }

    public IEnumerable<string> DescribePage()
    {
        ModPage page = Page;
        yield return "Risk of Options: " + page.Name;
        yield return "  " + page.Description;
        yield return page.Icon ? $"  icon {page.Icon.rect.width}x{page.Icon.rect.height}" : "  no icon";
        foreach (BaseOption option in page.Options)
            yield return $"  {option.Entry.Definition.Section}/{option.Entry.Definition.Key}: {option.Summary} = {option.Entry.GetSerializedValue()}";
    }

    public static string ScreenRect(RectTransform rect)
    {
        var corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners 0
        // and 2 span the rectangle.
        rect.GetWorldCorners(corners);
        return $"[{F(corners[0].x)}, {F(corners[0].y)} .. {F(corners[2].x)}, {F(corners[2].y)}]";
    }

    // Radii where the mesh turns from transparent to drawn and back, centre and colours drawn.
    private static string Ring(Graphic graphic, float scale)
    {
        VertexHelper mesh = graphic.rebuiltMesh;
        // Radii are vertex distances from the graphic's own origin, times the scale; drawn keeps
        // those whose vertex, at the same index, has non-zero alpha.
        float[] all = mesh.positions.Select(p => Mathf.Sqrt(p.sqrMagnitude) * scale).ToArray();
        float[] drawn = all.Where((_, i) => mesh.colors[i].a > 0).ToArray();
        if (drawn.Length == 0)
            return "empty";
        // Example: radii 10, 12, 20, 22 with 12 and 20 drawn give inner (10+12)/2 = 11 and outer
        // (20+22)/2 = 21; if the smallest radius is drawn, inner is 0, a filled disc.
        float inner = all.Min() < drawn.Min() ? (all.Min() + drawn.Min()) / 2f : 0f;
        float outer = (drawn.Max() + all.Max()) / 2f;
        Vector3 centre = graphic.transform.position;
        string colours = string.Join(" ", mesh.colors.Where(c => c.a > 0).Select(c => c.ToString()).Distinct());
        return $"r {F(inner)}..{F(outer)} at {F(centre.x)}, {F(centre.y)} {colours}";
    }

    private static string PathOf(Transform transform, Transform root)
        => transform == root || transform.parent == null ? transform.name : PathOf(transform.parent, root) + "/" + transform.name;

    private static Type StateType(string name)
        => EntityStateCatalog.FindStateType(name) ?? throw new ArgumentException($"No state type '{name}'.");

    private static (string, string) Split(string text, char separator)
    {
        int at = text.IndexOf(separator);
        // Splits at the first separator only: "a=b=c" gives ("a", "b=c"); with no separator the
        // second part is null.
        return at < 0 ? (text, null) : (text.Substring(0, at), text.Substring(at + 1));
    }

    /// <summary>
    /// Prints at most two decimals, drops trailing zeros and always uses a dot: 16f gives "16",
    /// 2.5f gives "2.5".
    /// </summary>
    private static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
