/*
 * Checks how spread sources turn a survivor's current entity states, configured state fields and
 * body bloom into a SpreadSample, and how SpreadProjection turns a half-angle into screen pixels.
 * Each test after the first opens a Session, spawns a survivor, sets spreadBloomAngle and machine
 * states through Host.State, then compares Degrees, Kind and Context as one tuple through Sample.
 * Configured fields and static spreads such as FireBarrage.maxSpread are set before the sample
 * that reads them, and the private subclasses keep per-type configuration apart.
 */
using EntityStates.Bandit2.Weapon;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Toolbot;
using RoR2;
using UnityEngine;
using Xunit;

namespace RoR2CustomCrosshair.Tests;

/// <summary>The spread math the Dynamic gap rests on, per source.</summary>
public class SpreadTests
{
    // State types of this test's own, so the configuration AttackSpread caches per type is this test's.
    private sealed class ConfiguredShotgun : FireShotgun2 { }
    private sealed class ConfiguredSlug : FireShotgun2 { }
    private sealed class ConfiguredLauncher : FireGrenadeLauncher { }

    /// <summary>
    /// Fails the test unless the source produced a sample, then packs its three fields into a tuple
    /// so that one Assert.Equal checks them together.
    /// </summary>
    private static (float, SpreadKind, string) Sample(ISpreadSource source, CharacterBody body)
    {
        Assert.True(source.TrySample(body, out SpreadSample sample));
        return (sample.Degrees, sample.Kind, sample.Context);
    }

    /// <summary>
    /// Splits comma-separated "name=value" pairs and passes each name and value to
    /// EntityStateCatalog.Configure, with the value still as text; a pair without '=' throws.
    /// </summary>
    private static void Configure(System.Type type, string fields)
    {
        foreach (string field in fields.Split(','))
            EntityStateCatalog.Configure(type, field.Split('=')[0], field.Split('=')[1]);
    }

    [Fact]
    public void AttackSpreadAndProjectionTurnStatesIntoPixels()
    {
        // Traced as (maxSpread 2 + the 1 passed in) times the larger scale 1.5, giving 4.5. This
        // is the same form that gives 3 in the Toolbot FireSpear case.
        Assert.True(AttackSpread.TryFromState(new FireSpear { maxSpread = 2f, spreadYawScale = 1f, spreadPitchScale = 1.5f }, 1f, out SpreadSample bullet));
        Assert.Equal((4.5f, SpreadKind.Bloom), (bullet.Degrees, bullet.Kind));
        Assert.True(AttackSpread.TryFromState(new FireGrenadeLauncher { maxSpread = 3f }, 1f, out SpreadSample projectile));
        // A projectile state reports its maxSpread unscaled as Fixed, with the state's type name
        // as context.
        Assert.Equal((3f, SpreadKind.Fixed, "FireGrenadeLauncher"), (projectile.Degrees, projectile.Kind, projectile.Context));
        // A state with no spread fields to read yields no sample.
        Assert.False(AttackSpread.TryFromState(new FirePistol2(), 1f, out _));
        // Negative degrees make the sample fall back to the Zero kind.
        Assert.Equal(SpreadKind.Zero, new SpreadSample(-1f, SpreadKind.Bloom, "negative").Kind);

        // A height of 1080 rows gives the 540-pixel half-height used below, and the new camera
        // keeps Unity's default 60-degree field of view.
        Screen.SetResolution(1920, 1080, true);
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        Assert.Equal(164.92f, SpreadProjection.HalfAngleToPixels(10f, camera), 2);  // tan 10 / tan 30 * 540
        // Half-angles past 89 degrees are clamped, so they project the same as 89.
        Assert.Equal(SpreadProjection.HalfAngleToPixels(89f, camera), SpreadProjection.HalfAngleToPixels(120f, camera));
        Assert.Equal(0f, SpreadProjection.HalfAngleToPixels(-1f, camera));
        camera.fieldOfView = 0f;
        // A zero field of view yields 0 pixels instead of dividing by zero.
        Assert.Equal(0f, SpreadProjection.HalfAngleToPixels(10f, camera));
        Object.Destroy(camera.gameObject);
    }

    [Fact]
    public void BanditEnvelopeAddsTheShotgunFanAndRevolverPrepReadsItsShot()
    {
        using var session = new Session();
        CharacterBody bandit = session.Play("Bandit2Body");
        bandit.spreadBloomAngle = 1f;
        var source = new BanditSpreadSource();
        Assert.True(source.CanHandle(bandit));

        Configure(typeof(ConfiguredShotgun), "maxSpread=1,bulletCount=5,minFixedSpreadYaw=2,maxFixedSpreadYaw=3,spreadYawScale=1,spreadPitchScale=2");
        // The source reads the configured fields of the state type that the primary skill
        // activates.
        bandit.skillLocator.primary.skillDef = StandInContent.SkillDefFor(typeof(ConfiguredShotgun));
        Assert.Equal((6f, SpreadKind.Bloom, "ConfiguredShotgun"), Sample(source, bandit));  // fan 3 + bloom 1 + (1 + 1) x yaw 1

        Configure(typeof(ConfiguredSlug), "maxSpread=1,bulletCount=1,maxFixedSpreadYaw=3,spreadYawScale=1,spreadPitchScale=2");
        bandit.skillLocator.primary.skillDef = StandInContent.SkillDefFor(typeof(ConfiguredSlug));
        Assert.Equal((4f, SpreadKind.Bloom, "ConfiguredSlug"), Sample(source, bandit));  // no fan: (1 + 1) x pitch 2

        Configure(typeof(FireSidearmSkullRevolver), "maxSpread=0.5");
        // While the prep state runs, the sample comes from the revolver's firing state. Its
        // maxSpread of 0.5 is reported as Fixed under that state's name.
        session.Host.State("Weapon=PrepSidearmSkullRevolver");
        Assert.Equal((0.5f, SpreadKind.Fixed, "FireSidearmSkullRevolver"), Sample(source, bandit));
    }

    [Fact]
    public void CommandoSabotageFanAndSuppressiveFireOverrideDoubleTapBloom()
    {
        using var session = new Session();
        CharacterBody commando = session.Play("CommandoBody");
        commando.spreadBloomAngle = 2f;
        var source = new CommandoSpreadSource();
        Assert.True(source.CanHandle(commando));
        // With no special weapon state, Double Tap reports the body's bloom of 2 directly.
        Assert.Equal((2f, SpreadKind.Bloom, "Double Tap"), Sample(source, commando));

        // The half-angle is the outermost pellet angle plus maxSpread 1, and the body's bloom of 2
        // is not added.
        session.Host.State("Weapon=Sabotage,projectileCount=3,yawSpread=10,maxSpread=1");
        Assert.Equal((11f, SpreadKind.Fixed, "Sabotage"), Sample(source, commando));  // pellets at -10, 0, 10 deg
        session.Host.State("Weapon=Sabotage,projectileCount=2,yawSpread=10,maxSpread=1");
        Assert.Equal((6f, SpreadKind.Fixed, "Sabotage"), Sample(source, commando));  // pellets at -5, 5 deg

        // This field is static, so the value stays set after the test ends.
        FireBarrage.maxSpread = 1.5f;
        session.Host.State("Weapon=FireBarrage");
        // The context here is the skill's display name, not the state's type name.
        Assert.Equal((1.5f, SpreadKind.Fixed, "Suppressive Fire"), Sample(source, commando));
    }

    [Fact]
    public void TableSourceAnswersTheFirstRuleOfTheFirstMachineWithAMatchingState()
    {
        using var session = new Session();
        CharacterBody loader = session.Play("LoaderBody", host => host.State("Hook=FirePistol2"));
        // Takes the first table source that accepts the loader; a null result would make the next
        // line throw.
        ISpreadSource table = System.Array.Find(BaseGameSurvivorSpread.Create(), s => s.CanHandle(loader));
        Assert.True(table.LogSamples);
        Assert.False(table.TrySample(loader, out _));  // no rule matches any machine's state
        session.Host.State("Hook=FireHook");
        Assert.Equal((0f, SpreadKind.Zero, "Grapple (straight projectile)"), Sample(table, loader));
        // Weapon and Hook now both match a rule. The Weapon machine answers, so it is checked
        // before Hook.
        session.Host.State("Weapon=BaseChargeFist");
        Assert.Equal("Gauntlet charging (charge does not change aim)", Sample(table, loader).Item3);
        // Once Weapon holds a state with no rule, the Hook machine's FireHook rule answers again.
        session.Host.State("Weapon=FirePistol2");
        Assert.Equal("Grapple (straight projectile)", Sample(table, loader).Item3);

        CharacterBody engi = session.Play("EngiBody", host => host.State("Weapon=ChargeGrenades"));
        engi.spreadBloomAngle = 2.5f;
        Assert.Equal((2.5f, SpreadKind.Bloom, "Bouncing Grenades (charging)"), Sample(System.Array.Find(BaseGameSurvivorSpread.Create(), s => s.CanHandle(engi)), engi));

        // This static field is read by the DLC table's Sear rule, which the Body machine's state
        // selects.
        EntityStates.Chef.Sear.maxSpread = 7f;
        CharacterBody chef = session.Play("ChefBody", host => host.State("Body=Sear"));
        Assert.Equal((7f, SpreadKind.Fixed, "Sear"), Sample(System.Array.Find(DlcSurvivorSpread.Create(), s => s.CanHandle(chef)), chef));
    }

    [Fact]
    public void ToolbotSpreadIsItsGunStateElseItsWeaponsConfiguredSpread()
    {
        using var session = new Session();
        CharacterBody toolbot = session.Play("ToolbotBody");
        toolbot.spreadBloomAngle = 2f;
        var source = new ToolbotSpreadSource();
        Assert.True(source.CanHandle(toolbot) && source.LogSamples);

        Configure(typeof(ConfiguredLauncher), "maxSpread=4");
        toolbot.skillLocator.primary.skillDef = StandInContent.SkillDefFor(typeof(ConfiguredLauncher));
        // With no gun state active, the primary skill's configured maxSpread of 4 is used as
        // Fixed.
        Assert.Equal((4f, SpreadKind.Fixed, "ConfiguredLauncher"), Sample(source, toolbot));
        session.Host.State("Weapon=FireSpear,maxSpread=1,spreadYawScale=1,spreadPitchScale=1");
        // The FireSpear gun state takes precedence over the skill: (maxSpread 1 + bloom 2) x 1 =
        // 3, reported as Bloom.
        Assert.Equal((3f, SpreadKind.Bloom, "FireSpear"), Sample(source, toolbot));
    }
}
