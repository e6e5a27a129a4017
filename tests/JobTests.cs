/*
 * Drives each plugin job end to end, from load and hooks through the settings file with its
 * clamping and version-one migration, the options page and which crosshair the HUD picks. It also
 * covers kept stock pips, pixel-scaled layers, the dynamic gap, launcher dots and unload.
 * Assertions read the log, the written config file, live CrosshairConfig values and session.Line.
 * That call reports the element drawn at a path as a pixel box or ring with its colors, or null
 * when nothing is drawn there. Settings change through host.Set as Section/Key=value and show
 * after a step.
 */
using System.IO;
using System.Linq;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace RoR2CustomCrosshair.Tests;

/// <summary>One test per job of ../shared/jobs.md, each starting where BepInEx creates Plugin.</summary>
public class JobTests
{
    /// <summary>
    /// Unity appends (Clone) to an instantiated prefab's name, so this is the custom template as
    /// the HUD shows it.
    /// </summary>
    private const string Standard = "RoR2CustomCrosshair(Clone)";

    [Fact]
    public void J1_LoadBindsSettingsBuildsTemplatesAndHooksTheHud()
    {
        using var session = new Session();
        Assert.Contains("[Info: RoR2 Custom Crosshair] RoR2 Custom Crosshair 0.2.0 loaded.", session.Log);
        Assert.Contains("[Info: RoR2 Custom Crosshair] Crosshair template ready.", session.Log);
        Assert.True(File.Exists(session.ConfigPath));
        Assert.NotEmpty(session.Host.Page.Options);
        session.Play("CommandoBody");
        Assert.NotNull(session.Host.Hud.GetComponent<HudCrosshairDriver>());
    }

    [Fact]
    public void J2_SettingsFileIsWrittenReadBackClampedAndRedraws()
    {
        using (var session = new Session())
        {
            string text = File.ReadAllText(session.ConfigPath);
            foreach (string section in new[] { "General", "Inner Bars", "Outer Bars", "Circle", "Center Dot", "Progress Bar", "Count Indicator" })
                Assert.Contains($"[{section}]", text);
            // Each setting carries its description, type, default and range into the file. Replace
            // drops carriage returns so the check also holds with Windows line endings.
            Assert.Contains("## Length of each arm, in pixels at 1920x1080.\n# Setting type: Single\n# Default value: 8\n# Acceptable value range: From 0.5 to 64\nLength = 8", text.Replace("\r", ""));

            session.Play("CommandoBody");
            // At 1920x1080 the right arm starts 4 px past the center 960 and runs the default 8 px
            // to 972. It is 2 px thick about y 540.
            Assert.Equal("[964, 539 .. 972, 541] RGBA(0, 255, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
            // The change shows after one step: 964 + 12 ends the arm at 976.
            session.Host.Set("Inner Bars/Length=12");
            session.Host.Step(1);
            Assert.Equal("[964, 539 .. 976, 541] RGBA(0, 255, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
        }

        // Length 100 is clamped to the 64 maximum while Gap 2.5 keeps its value. Config Version 2
        // is the same version that the migration in J3 writes.
        using (new Session("[Inner Bars]\nLength = 100\nGap = 2.5\n[Internal]\nConfig Version = 2\n"))
        {
            Assert.Equal(64f, CrosshairConfig.InnerBars.Length.Value);
            Assert.Equal(2.5f, CrosshairConfig.InnerBars.Gap.Value);
        }
    }

    [Fact]
    public void J3_VersionOneFileMovesUnderInnerBars()
    {
        // A file without Config Version is read as version one. Its values move under Inner Bars,
        // and the rewritten file drops [Crosshair] and [Outline] and records version 2.
        using var session = new Session("[Crosshair]\nLength = 12\n[Crosshair Color]\nR = 255\nG = 0\n[Outline]\nEnabled = false\n");
        Assert.Equal(12f, CrosshairConfig.InnerBars.Length.Value);
        Assert.Equal(255, CrosshairConfig.InnerBars.Fill.Red.Value);
        Assert.Equal(0, CrosshairConfig.InnerBars.Fill.Green.Value);
        Assert.False(CrosshairConfig.InnerBars.Outline.Enabled.Value);
        string text = File.ReadAllText(session.ConfigPath);
        Assert.DoesNotContain("[Crosshair]", text);
        Assert.DoesNotContain("[Outline]", text);
        Assert.Contains("Config Version = 2", text);
    }

    [Fact]
    public void J4_RiskOfOptionsPageHasOneOptionPerSettingAndWritesIt()
    {
        using var session = new Session();
        var page = session.Host.Page;
        Assert.StartsWith("Procedural crosshair", page.Description);
        Assert.Equal(256f, page.Icon.rect.width);
        int settings = File.ReadAllLines(session.ConfigPath).Count(l => l.Contains(" = ")) - 1;  // less Config Version
        Assert.Equal(settings, page.Options.Count);

        // Summary names the widget each setting got: a check box for bools, a choice for the enum,
        // a 0.5-step slider within a float's range, and an int slider for color channels.
        BaseOption Option(string key) => page.Options.First(o => o.Entry.Definition.Section == "Inner Bars" && o.Entry.Definition.Key == key);
        Assert.Equal("check box", Option("Enabled").Summary);
        Assert.Equal("choice Static|Dynamic", Option("Mode").Summary);
        Assert.Equal("step slider 0.5..64 step 0.5", Option("Length").Summary);
        Assert.Equal("int slider 0..255", Option("R").Summary);
        // Values set through the page are snapped and clamped: 12.3 goes to the nearest 0.5 step,
        // 12.5, and 300 to 255.
        session.Host.Set("Inner Bars/Length=12.3");
        session.Host.Set("Inner Bars/R=300");
        session.Host.Set("Inner Bars/Mode=Dynamic");
        Assert.Equal(12.5f, CrosshairConfig.InnerBars.Length.Value);
        Assert.Equal(255, CrosshairConfig.InnerBars.Fill.Red.Value);
        Assert.Equal(CrosshairMode.Dynamic, CrosshairConfig.InnerBars.Mode.Value);
    }

    [Fact]
    public void J5_OwnLiveSurvivorGetsTheCustomCrosshairADeadOneKeepsTheGames()
    {
        Assert.Equal(Standard, Session.Pick("CommandoBody"));
        Assert.Equal("StandardCrosshair(Clone)", Session.Pick("CommandoBody", host => host.Body.healthComponent.health = 0f));
    }

    [Fact]
    public void J6_AmmoCrosshairKeepsItsStockDisplaysUnlessTheCountIndicatorSupersedesThem()
    {
        using (var session = new Session())
        {
            // With the Count Indicator on, Bandit's shell pips are superseded, so the standard
            // template shows. With it off, a RoR2CustomCrosshair_ copy of the game's Bandit
            // crosshair is kept.
            session.Play("Bandit2Body");
            Assert.Equal(Standard, session.Crosshair);
            Assert.Contains(session.Log, l => l.Contains("Bandit2Crosshair: count pips superseded by the Count Indicator"));
        }
        Assert.Equal("RoR2CustomCrosshair_Bandit2Crosshair(Clone)",
            Session.Pick("Bandit2Body", host => host.Set("Count Indicator/Enabled=false")));

        // A kept pip under a group that also holds other art: only the pip's branch stays.
        using (new Session())
        {
            var vanilla = new GameObject("AmmoCrosshair", typeof(RectTransform), typeof(CrosshairController), typeof(HudElement));
            var group = new GameObject("Ammo", typeof(RectTransform)).transform;
            group.SetParent(vanilla.transform, false);
            var pip = new GameObject("Stock1", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            pip.transform.SetParent(group, false);
            ((RectTransform)pip.transform).anchoredPosition = new Vector2(0f, -32f);
            new GameObject("Frame", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform.SetParent(group, false);
            vanilla.GetComponent<CrosshairController>().skillStockSpriteDisplays = new[]
            {
                new CrosshairController.SkillStockSpriteDisplay { target = pip, skillSlot = SkillSlot.Primary, minimumStockCountToBeValid = 1 },
            };
            // activeInHierarchy needs every parent active, so the Ammo group stays on for the pip
            // to pass. The Frame sibling must therefore be switched off on its own.
            Transform kept = CrosshairPrefabFactory.BuildStockPreserving(vanilla, new GameObject("Holder").transform).transform.Find("Ammo");
            Assert.True(kept.Find("Stock1").gameObject.activeInHierarchy);
            Assert.False(kept.Find("Frame").gameObject.activeInHierarchy);
        }
    }

    [Fact]
    public void J7_LayersAreDrawnInPixelsScaledToTheScreen()
    {
        using (var session = new Session())
        {
            session.Host.Set("Circle/Enabled=true");
            session.Host.Set("Center Dot/Enabled=true");
            session.Play("CommandoBody");
            // FillTop runs from y 544 to 552 (gap 4, length 8). Its outline's top row is one pixel
            // wider on each side than the 2 px fill.
            Assert.Equal("[959, 544 .. 961, 552] RGBA(0, 255, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/FillTop"));
            Assert.Equal("[958, 552 .. 962, 553] RGBA(0, 0, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/OutlineTopTop"));
            Assert.Equal("ring r 15..19 at 960, 540 RGBA(0, 0, 0, 255) RGBA(255, 255, 255, 255)", session.Line("ProceduralCrosshair/Circle/Ring"));
            Assert.Equal("ring r 0..2 at 960, 540 RGBA(0, 255, 0, 255) RGBA(0, 0, 0, 255)", session.Line("ProceduralCrosshair/CenterDot/Dot"));
        }

        // At 1280x720 the scale is 2/3. The 4 px gap becomes 3, the arm ends at 640 + 12 × 2/3 =
        // 648, and the 2 px thickness becomes 1. One step after returning to 1920x1080 restores
        // the reference sizes.
        using (var session = new Session(width: 1280, height: 720))
        {
            session.Play("CommandoBody");
            Assert.Equal("[643, 360 .. 648, 361] RGBA(0, 255, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
            Screen.SetResolution(1920, 1080, true);
            session.Host.Step(1);
            Assert.Equal("[964, 539 .. 972, 541] RGBA(0, 255, 0, 255)", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
        }
    }

    [Fact]
    public void J8_DynamicGapFollowsTheWeaponsSpread()
    {
        using var session = new Session();
        session.Host.Set("Inner Bars/Mode=Dynamic");
        CharacterBody commando = session.Play("CommandoBody");
        Assert.StartsWith("[964,", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
        commando.spreadBloomAngle = 2f;  // Double Tap: 2 deg at 60 deg FOV is 32.75 px
        session.Host.Step(1);
        // The arm start moves by the rounded spread: 964 + 32.75 gives 997.
        Assert.StartsWith("[997,", session.Line("ProceduralCrosshair/InnerBars/FillRight"));
    }

    [Fact]
    public void J9_ScrapLauncherStockIsDrawnAsDotsBelowTheCrosshair()
    {
        using var session = new Session();
        session.Play("ToolbotBody", host => host.Skill("Primary=FireGrenadeLauncher:3/4"));
        Assert.Equal(Standard, session.Crosshair);
        // Dots sit 9 px apart (947, 956, 965), 24 px below the center at 540. At 3 of 4, Dot3
        // gives no line.
        Assert.StartsWith("ring r 0..3 at 947, 516", session.Line("ProceduralCrosshair/Indicators/Count1/Dot0"));
        Assert.StartsWith("ring r 0..3 at 965, 516", session.Line("ProceduralCrosshair/Indicators/Count1/Dot2"));
        Assert.Null(session.Line("ProceduralCrosshair/Indicators/Count1/Dot3"));
    }

    [Fact]
    public void J10_UnloadRemovesTheHookAndEveryDriverAndDropsTheTemplates()
    {
        var session = new Session();
        session.Play("CommandoBody");
        session.Dispose();
        // With only UnityEngine imported, Object here is UnityEngine.Object. After Dispose no
        // driver survives, the templates are no longer ready, and a newly spawned HUD gets no
        // driver.
        Assert.Empty(Object.FindObjectsOfType<HudCrosshairDriver>());
        Assert.False(CrosshairDisplayPolicy.IsReady);
        HUD hud = StandInContent.SpawnPlayer("CommandoBody");
        Assert.Null(hud.GetComponent<HudCrosshairDriver>());
        Object.Destroy(hud.gameObject);
    }
}
