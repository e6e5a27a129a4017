/*
 * Checks which crosshair the HUD shows, read through Session.Pick as the instance's name. The
 * result is the game's own crosshair when the custom one must stay out, the standard custom
 * template, or a RoR2CustomCrosshair_ copy of a game crosshair. The cases cover a camera override,
 * a viewer whose body is another object, the General switch, a hidden HUD, a charging Mage,
 * counted pips, sprint and lent crosshairs, and a Railgunner crosshair with extra art.
 */
using Xunit;

namespace RoR2CustomCrosshair.Tests;

/// <summary>Which crosshair the HUD shows: the driver's ownership rules and the template precedence.</summary>
public class PolicyTests
{
    private const string Standard = "RoR2CustomCrosshair(Clone)";
    private const string Vanilla = "StandardCrosshair(Clone)";

    [Fact]
    public void OnlyTheLocalUsersOwnUnoverriddenBodyIsReplaced()
    {
        Assert.Equal(Vanilla, Session.Pick("CommandoBody", host => host.Rig.hasOverride = true));
        // A viewer whose cached body is the rig's own object, not the played body, keeps the
        // vanilla crosshair.
        Assert.Equal(Vanilla, Session.Pick("CommandoBody", host => host.Rig.localUserViewer.cachedBodyObject = host.Rig.gameObject));
        Assert.Equal(Vanilla, Session.Pick("CommandoBody", host => host.Set("General/Enabled=false")));

        using var session = new Session();
        session.Play("CommandoBody");
        // Hiding the HUD makes the driver release control, and the last log line says so.
        session.Host.Hud.gameObject.SetActive(false);
        Assert.Equal("[Debug: RoR2 Custom Crosshair] Custom crosshair released; vanilla crosshair logic in control.", session.Log[^1]);
    }

    [Fact]
    public void ChargeDisplayYieldsToTheProgressBar()
    {
        void Charging(RoR2CustomCrosshair.Example.Host host) => host.State("Weapon=BaseChargeBombState,baseDuration=1");
        Assert.Equal("RoR2CustomCrosshair_MageCrosshair_ChargeDisplay(Clone)", Session.Pick("MageBody", host =>
        {
            host.Set("Progress Bar/Enabled=false");
            Charging(host);
        }));
        Assert.Equal(Standard, Session.Pick("MageBody", Charging));  // charge on the bar, bolts on the Count Indicator
    }

    [Fact]
    public void CountPipsAreSupersededWhileCountedOrAlwaysForMulT()
    {
        // With Flamethrower as primary the Mage keeps its pips in its copy. Toolbot's lent
        // dual-wield crosshair still yields the standard template.
        Assert.Equal("RoR2CustomCrosshair_MageCrosshair(Clone)", Session.Pick("MageBody", host => host.Skill("Primary=Flamethrower")));
        Assert.Equal(Standard, Session.Pick("ToolbotBody", host => host.Lend("RoR2/Base/Toolbot/ToolbotDualWieldCrosshair.prefab")));
    }

    [Fact]
    public void SprintAndLentCrosshairsFallBackToTheWeaponsCrosshair()
    {
        const string BanditShells = "RoR2CustomCrosshair_Bandit2Crosshair(Clone)";
        // Sprinting or a lent prep crosshair still resolves to the copy of the Bandit primary's
        // crosshair.
        Assert.Equal(BanditShells, Session.Pick("Bandit2Body", host =>
        {
            host.Set("Count Indicator/Enabled=false");
            host.Body.isSprinting = true;
        }));
        Assert.Equal(BanditShells, Session.Pick("Bandit2Body", host =>
        {
            host.Set("Count Indicator/Enabled=false");
            host.Lend("RoR2/Base/Bandit2/Bandit2CrosshairPrepRevolver.prefab");
        }));
    }

    [Fact]
    public void PureReticleBecomesTheStandardTemplateAnythingElseGetsTheOverlay()
    {
        Assert.Equal(Standard, Session.Pick("HuntressBody"));
        using var session = new Session();
        session.Play("RailgunnerBody");
        Assert.Equal("RoR2CustomCrosshair_RailgunnerCrosshair(Clone)", session.Crosshair);
        // The Railgunner copy keeps ScopeOverlay, drops its Left element and adds the procedural
        // bars.
        Assert.NotNull(session.Line("ScopeOverlay"));
        Assert.Null(session.Line("Left"));
        Assert.NotNull(session.Line("ProceduralCrosshair/InnerBars/FillLeft"));
    }
}
