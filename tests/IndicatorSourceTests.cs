/*
 * Exercises the readers and sources that fill indicator channels against a played body. It covers
 * stock and state-gated readers, the attack-speed-scaled charge clock, a table of rules packed
 * into an IndicatorFrame, and the Toolbot source with one or two weapons. Each test opens its own
 * Session and drives states, skills and the clock through session.Host. It then reads a reader
 * delegate, which returns false while closed, or the frame's zero-based channels.
 */
using EntityStates.Bandit2.Weapon;
using EntityStates.Mage.Weapon;
using RoR2;
using Xunit;

namespace RoR2CustomCrosshair.Tests;

/// <summary>The readers and sources that fill the indicator channels.</summary>
public class IndicatorSourceTests
{
    private static readonly BodyStateMachine Weapon = new BodyStateMachine("Weapon");

    [Fact]
    public void ReadersGateOnSkillAndStateAndTimeTheirCharge()
    {
        using var session = new Session();
        CharacterBody bandit = session.Play("Bandit2Body");
        // The reader is gated on the state type the primary skill fires. The played Bandit opens
        // with FireShotgun2 at 4 of 4, and the same slot stays closed for Bandit2FireRifle.
        CountReader shells = IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(FireShotgun2));
        Assert.True(shells(bandit, out int current, out int maximum));
        Assert.Equal((4, 4), (current, maximum));
        Assert.False(IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(Bandit2FireRifle))(bandit, out _, out _));

        CountReader whileShiv = IndicatorReaders.WhileState(Weapon, typeof(Bandit2FireShiv), shells);
        ProgressReader holding = IndicatorReaders.Holding(Weapon, typeof(Bandit2FireShiv));
        // Both gated readers stay closed until the host enters Bandit2FireShiv. After that,
        // WhileState passes the shells through and Holding reads full and ready.
        Assert.False(whileShiv(bandit, out _, out _));
        Assert.False(holding(bandit, out _, out _));
        session.Host.State("Weapon=Bandit2FireShiv");
        Assert.True(whileShiv(bandit, out current, out _) && current == 4);
        Assert.True(holding(bandit, out float progress, out bool ready) && ready && progress == 1f);

        // Charge: 1 s at attack speed 2 is 0.5 s; a new state restarts the clock, leaving it closes the reader.
        bandit.attackSpeed = 2f;
        ProgressReader charge = IndicatorReaders.Charge<BaseChargeBombState>(Weapon, (state, speed) => state.baseDuration / speed);
        session.Host.State("Weapon=BaseChargeBombState,baseDuration=1");
        Assert.True(charge(bandit, out progress, out _));
        Assert.Equal(0f, progress);
        // Fifteen steps give half of the 0.5 s charge, which makes one step 1/60 s, so 0.25 s have
        // passed.
        session.Host.Step(15);
        Assert.True(charge(bandit, out progress, out ready));
        Assert.Equal(0.5f, progress, 3);
        Assert.False(ready);
        session.Host.State("Weapon=BaseChargeBombState");
        Assert.True(charge(bandit, out progress, out _));
        Assert.Equal(0f, progress);
        // Thirty-one steps are about 0.517 s, just past half a second, and the charge reads ready.
        session.Host.Step(31);
        Assert.True(charge(bandit, out _, out ready) && ready);
        session.Host.State("Weapon=Bandit2FireShiv");
        Assert.False(charge(bandit, out _, out _));
    }

    [Fact]
    public void TableSourcePacksTheRulesThatReadIntoTheFirstChannels()
    {
        using var session = new Session();
        CharacterBody bandit = session.Play("Bandit2Body");
        // Builds a rule with a fixed value that is never ready, whose reader opens or stays closed
        // as the test asks.
        ProgressRule Progress(string label, float value, bool open) => new ProgressRule(label, (CharacterBody body, out float p, out bool ready) =>
        {
            p = value;
            ready = false;
            return open;
        });
        // Rules closed at sampling take no channel. The first progress rule and the secondary
        // count rule drop out, so 0.25 and 0.5 land in Progress[0] and Progress[1], and the shells
        // land in Counts[0], leaving Counts[1] inactive.
        var source = new TableIndicatorSource("Test", "Bandit2Body",
            new[] { Progress("closed", 0.1f, false), Progress("first", 0.25f, true), Progress("second", 0.5f, true), Progress("third", 0.75f, true) },
            new[] { new CountRule("closed", IndicatorReaders.SkillStock(SkillSlot.Secondary)), new CountRule("shells", IndicatorReaders.SkillStock(SkillSlot.Primary)) });
        Assert.True(source.CanHandle(bandit));
        Assert.False(source.CanHandle(session.Play("CommandoBody")));

        var frame = new IndicatorFrame();
        source.Sample(bandit, frame);
        Assert.Equal(new ProgressIndicatorState(0.25f, false), frame.Progress[0]);
        Assert.Equal(new ProgressIndicatorState(0.5f, false), frame.Progress[1]);
        Assert.Equal(new CountIndicatorState(4, 4), frame.Counts[0]);
        Assert.False(frame.Counts[1].Active);
    }

    [Fact]
    public void ToolbotSourceCountsTheLauncherAndTimesTheRebarForBothWeapons()
    {
        using var session = new Session();
        // Skill strings read slot=state:stock/maximum, so the primary is the launcher at 2 of 4
        // and no rebar timer opens yet.
        CharacterBody toolbot = session.Play("ToolbotBody", host => host.Skill("Primary=FireGrenadeLauncher:2/4"));
        var source = new ToolbotIndicatorSource();
        var frame = new IndicatorFrame();
        Assert.True(source.CanHandle(toolbot));
        source.Sample(toolbot, frame);
        Assert.Equal(new CountIndicatorState(2, 4), frame.Counts[0]);
        Assert.False(frame.AnyProgress);

        // A FireSpear in the second primary slot with 0.25 cooldown left reads 0.75 and not ready
        // once the Body machine is in ToolbotDualWieldBase. Meanwhile the launcher keeps
        // Counts[0].
        GenericSkill rebar = session.Host.Skill("Primary2=FireSpear:0/1");
        rebar.cooldownRemaining = 0.25f;
        session.Host.State("Body=ToolbotDualWieldBase");
        source.Sample(toolbot, frame);
        Assert.Equal(new CountIndicatorState(2, 4), frame.Counts[0]);
        Assert.Equal(new ProgressIndicatorState(0.75f, false), frame.Progress[0]);

        // After Clear, a loaded FireSpear as primary reads full and ready in Progress[0], and the
        // second slot's rebar moves to Progress[1]. With no launcher, no count opens.
        frame.Clear();
        session.Host.Skill("Primary=FireSpear:1/1");
        source.Sample(toolbot, frame);
        Assert.Equal(new ProgressIndicatorState(1f, true), frame.Progress[0]);
        Assert.Equal(new ProgressIndicatorState(0.75f, false), frame.Progress[1]);
        Assert.False(frame.AnyCount);
    }
}
