/*
 * Describes each survivor's indicators as tables of labelled readers. ProgressRule and CountRule
 * each pair a debug-log label with a reader delegate. TableIndicatorSource recognises a body by
 * its catalog name and, on each sample, runs its rules in order, packing the ones that report
 * active into consecutive channels of an IndicatorFrame and logging channel changes.
 * SurvivorIndicators.Create builds the sources, one ToolbotIndicatorSource and a table per
 * survivor, from IndicatorReaders factories and two hand-written readers. The state machines and
 * the pistol matcher are static, so every rule built here shares them.
 */
using EntityStates.Chef;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    internal sealed class ProgressRule
    {
        /// <summary>
        /// Used here only in TableIndicatorSource's debug lines; Read decides whether the rule is
        /// active and supplies its values.
        /// </summary>
        internal readonly string Label;
        internal readonly ProgressReader Read;

        internal ProgressRule(string label, ProgressReader read)
        {
            Label = label;
            Read = read;
        }
    }

    internal sealed class CountRule
    {
        internal readonly string Label;
        internal readonly CountReader Read;

        internal CountRule(string label, CountReader read)
        {
            Label = label;
            Read = read;
        }
    }

    /// <summary>One survivor as data: its set pieces and where to read them.</summary>
    internal sealed class TableIndicatorSource : IIndicatorSource
    {
        private readonly string _survivor;
        private readonly string _bodyName;
        private readonly ProgressRule[] _progress;
        private readonly CountRule[] _counts;
        private const float LogInterval = 0.5f;

        /// <summary>
        /// Resolved on the first CanHandle and then cached; while the catalog still answers None
        /// the lookup repeats on each call and the source accepts no body.
        /// </summary>
        private BodyIndex _bodyIndex = BodyIndex.None;
        /// <summary>
        /// Last logged values per channel, used only to keep repeated debug lines out of the log.
        /// </summary>
        private readonly string[] _loggedProgressRule = new string[IndicatorFrame.Channels];
        private readonly bool[] _loggedReady = new bool[IndicatorFrame.Channels];
        private readonly string[] _loggedCountRule = new string[IndicatorFrame.Channels];
        private readonly CountIndicatorState[] _loggedCount = new CountIndicatorState[IndicatorFrame.Channels];
        /// <summary>
        /// Earliest unscaled time at which a count channel may log again while its rule stays the
        /// same.
        /// </summary>
        private readonly float[] _nextCountLog = new float[IndicatorFrame.Channels];

        internal TableIndicatorSource(string survivor, string bodyName, ProgressRule[] progress, CountRule[] counts)
        {
            _survivor = survivor;
            _bodyName = bodyName;
            _progress = progress;
            _counts = counts;
        }

        public bool CanHandle(CharacterBody body)
        {
            if (_bodyIndex == BodyIndex.None)
            {
                _bodyIndex = BodyCatalog.FindBodyIndex(_bodyName);
                if (_bodyIndex == BodyIndex.None)
                {
                    return false;
                }
            }

            return body.bodyIndex == _bodyIndex;
        }

        public void Sample(CharacterBody body, IndicatorFrame frame)
        {
            // Channels actually sampled (the gates below yield zero or one each): packing by channel keeps the renderer
            // from drawing a hole wherever a body's charge or laser gate is closed.
            int progressChannel = 0;
            foreach (ProgressRule rule in _progress)
            {
                // Once every channel is used, the remaining rules are not read at all.
                if (progressChannel >= IndicatorFrame.Channels)
                {
                    break;
                }

                // An inactive rule takes no channel: for False Son with no club charge but a laser
                // charge, the laser lands on channel 0.
                if (rule.Read(body, out float progress, out bool ready))
                {
                    ProgressIndicatorState state = new ProgressIndicatorState(progress, ready);
                    frame.SetProgress(progressChannel, state);
                    LogProgress(progressChannel, rule.Label, state);
                    progressChannel++;
                }
            }

            // Channels left over are logged as inactive, so a channel whose rule just stopped
            // reporting logs that once.
            while (progressChannel < IndicatorFrame.Channels)
            {
                LogProgress(progressChannel, null, default);
                progressChannel++;
            }

            int countChannel = 0;
            foreach (CountRule rule in _counts)
            {
                if (countChannel >= IndicatorFrame.Channels)
                {
                    break;
                }

                if (rule.Read(body, out int current, out int maximum))
                {
                    CountIndicatorState state = new CountIndicatorState(current, maximum);
                    frame.SetCount(countChannel, state);
                    LogCount(countChannel, rule.Label, state);
                    countChannel++;
                }
            }

            while (countChannel < IndicatorFrame.Channels)
            {
                LogCount(countChannel, null, default);
                countChannel++;
            }
        }

        private void LogProgress(int channel, string rule, in ProgressIndicatorState state)
        {
            // Logs when the channel's label changes, or while active when Ready flips; the
            // progress value alone never logs, so a charge logs at its start and when it becomes
            // ready.
            if (rule == _loggedProgressRule[channel] && (rule == null || state.Ready == _loggedReady[channel]))
            {
                return;
            }

            _loggedProgressRule[channel] = rule;
            _loggedReady[channel] = state.Ready;
            Plugin.Log.LogDebug(rule == null
                ? $"[Indicator] {_survivor} progress {channel + 1}: inactive"
                : $"[Indicator] {_survivor} progress {channel + 1}: {rule}, progress {state.Progress:0.00}, ready {state.Ready}");
        }

        private void LogCount(int channel, string rule, in CountIndicatorState state)
        {
            // A new label logs at once; a new value under the same label logs at most every
            // LogInterval seconds. A change inside that window still logs on the first sample
            // after it ends, because the remembered count is not updated while suppressed.
            if (rule == _loggedCountRule[channel] && (rule == null || state.Equals(_loggedCount[channel]) || Time.unscaledTime < _nextCountLog[channel]))
            {
                return;
            }

            _loggedCountRule[channel] = rule;
            _loggedCount[channel] = state;
            _nextCountLog[channel] = Time.unscaledTime + LogInterval;
            Plugin.Log.LogDebug(rule == null
                ? $"[Indicator] {_survivor} count {channel + 1}: inactive"
                : $"[Indicator] {_survivor} count {channel + 1}: {rule}, {state.Current} / {state.Maximum}");
        }
    }

    internal static class SurvivorIndicators
    {
        private static readonly BodyStateMachine Weapon = new BodyStateMachine("Weapon");
        private static readonly BodyStateMachine Body = new BodyStateMachine("Body");
        /// <summary>
        /// Static, so its per-SkillDef answers last as long as the process.
        /// </summary>
        private static readonly IndicatorReaders.SkillMatcher NanoPistol = new IndicatorReaders.SkillMatcher(new[] { typeof(EntityStates.DroneTech.Weapon.FireNanoPistol) });
        /// <summary>
        /// Roll charge is full at a gearCharge of 0.9: 0.45 gives progress 0.5, and 0.9 or more
        /// gives 1 and ready.
        /// </summary>
        private const float ChefTopGear = 0.9f;

        /// <summary>
        /// Each call builds new sources and readers, each with its own body-index cache, log
        /// history and charge timers.
        /// </summary>
        internal static IIndicatorSource[] Create() => new IIndicatorSource[]
        {
            new ToolbotIndicatorSource(),
            Bandit(),
            Huntress(),
            Engineer(),
            Artificer(),
            Loader(),
            VoidFiend(),
            Seeker(),
            FalseSon(),
            Chef(),
            DroneTech(),
        };

        /// <summary>
        /// A table with no rules of a kind writes none of those channels and logs them all as
        /// inactive.
        /// </summary>
        private static ProgressRule[] NoProgress => Array.Empty<ProgressRule>();
        private static CountRule[] NoCounts => Array.Empty<CountRule>();

        // Each list names what the state means; IndicatorReaders owns the reading it abbreviates.
        private static IIndicatorSource Bandit() => new TableIndicatorSource("Bandit", "Bandit2Body", NoProgress, new[]
        {
            new CountRule("Primary shells", IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(EntityStates.Bandit2.Weapon.Bandit2FireRifle), typeof(EntityStates.Bandit2.Weapon.FireShotgun2))),
        });

        private static IIndicatorSource Huntress() => new TableIndicatorSource("Huntress", "HuntressBody", NoProgress, new[]
        {
            new CountRule("Ballista shots", IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(EntityStates.Huntress.Weapon.FireArrowSnipe))),
        });

        private static IIndicatorSource Engineer() => new TableIndicatorSource("Engineer", "EngiBody", NoProgress, new[]
        {
            new CountRule("Harpoons available", IndicatorReaders.WhileState(Weapon, typeof(EntityStates.Engi.EngiMissilePainter.Paint), IndicatorReaders.SkillStock(SkillSlot.Utility, typeof(EntityStates.Engi.EngiMissilePainter.Paint)))),
        });

        private static IIndicatorSource Artificer() => new TableIndicatorSource("Artificer", "MageBody", new[]
        {
            new ProgressRule("Nano-Bomb/Spear charge", IndicatorReaders.Charge<EntityStates.Mage.Weapon.BaseChargeBombState>(Weapon, (state, speed) => state.baseDuration / speed)),
        }, new[]
        {
            new CountRule("Bolt charges", IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(EntityStates.Mage.Weapon.FireFireBolt))),
        });

        private static IIndicatorSource Loader() => new TableIndicatorSource("Loader", "LoaderBody", new[]
        {
            new ProgressRule("Gauntlet charge", IndicatorReaders.Charge<EntityStates.Loader.BaseChargeFist>(Weapon, (state, speed) => state.baseChargeDuration / speed)),
        }, NoCounts);

        /// <summary>
        /// Both rules read the Weapon machine; an active rule takes the lowest free channel, so the
        /// hold indicator moves to channel 0 whenever the charge rule is inactive.
        /// </summary>
        private static IIndicatorSource VoidFiend() => new TableIndicatorSource("Void Fiend", "VoidSurvivorBody", new[]
        {
            new ProgressRule("Flood charge", IndicatorReaders.Charge<EntityStates.VoidSurvivor.Weapon.ChargeMegaBlaster>(Weapon, (state, speed) => state.baseDuration / speed)),
            new ProgressRule("Flood charged", IndicatorReaders.Holding(Weapon, typeof(EntityStates.VoidSurvivor.Weapon.ReadyMegaBlaster))),
        }, NoCounts);

        private static IIndicatorSource Seeker() => new TableIndicatorSource("Seeker", "SeekerBody", new[]
        {
            new ProgressRule("Palm Blast charge", IndicatorReaders.Charge<EntityStates.Seeker.BaseChargePalmBlast>(Weapon, (state, speed) => state.baseChargeDuration / speed)),
        }, NoCounts);

        private static IIndicatorSource FalseSon() => new TableIndicatorSource("False Son", "FalseSonBody", new[]
        {
            new ProgressRule("Club charge", IndicatorReaders.Charge<EntityStates.FalseSon.ClubSwing3>(Weapon, (state, speed) => state.baseChargeDuration / speed)),
            new ProgressRule("Laser of the Father charge", IndicatorReaders.Charge<EntityStates.FalseSon.LaserFather>(Weapon, (state, speed) => state.baseChargeDuration / speed)),
        }, new[]
        {
            new CountRule("Lunar Spikes/Stake", IndicatorReaders.SkillStock(SkillSlot.Secondary, typeof(EntityStates.FalseSon.LunarSpikes))),
        });

        private static IIndicatorSource Chef() => new TableIndicatorSource("CHEF", "ChefBody", new[]
        {
            new ProgressRule("Roll charge", ChefRollCharge),
        }, new[]
        {
            new CountRule("Cleavers", IndicatorReaders.SkillStock(SkillSlot.Primary, typeof(EntityStates.Chef.Dice))),
        });

        /// <summary>
        /// Reads the Body machine rather than Weapon, and reports only while the state is RolyPoly
        /// and a ChefController exists with rolyPolyStarted false.
        /// </summary>
        private static bool ChefRollCharge(CharacterBody body, out float progress, out bool ready)
        {
            progress = 0f;
            ready = false;
            if (!(Body.StateOf(body) is RolyPoly roll))
            {
                return false;
            }

            ChefController controller = body.GetComponent<ChefController>();
            if (!controller || controller.rolyPolyStarted)
            {
                return false;
            }

            progress = Mathf.Clamp01(roll.gearCharge / ChefTopGear);
            ready = roll.gearCharge >= ChefTopGear;
            return true;
        }

        /// <summary>
        /// The paint rule reports only inside Paint and the pistol rule only outside it, so on any
        /// sample at most one of them reports and it takes count channel 0.
        /// </summary>
        private static IIndicatorSource DroneTech() => new TableIndicatorSource("Drone Tech", "DroneTechBody", NoProgress, new[]
        {
            new CountRule("Drone paint locks available", IndicatorReaders.WhileState(Weapon, typeof(EntityStates.DroneTech.Weapon.Paint.Paint), IndicatorReaders.SkillStock(SkillSlot.Secondary, typeof(EntityStates.DroneTech.Weapon.Paint.Paint)))),
            new CountRule("Nano pistol charge", DroneTechPistolCharge),
        });

        /// <summary>
        /// The pistol's stock less one, outside the paint state; reported only while more than one stock fits.
        /// </summary>
        private static bool DroneTechPistolCharge(CharacterBody body, out int current, out int maximum)
        {
            // Stock 3 of 4 reports 2 / 3; a pistol with maxStock 1 gives maximum 0 and reports
            // nothing.
            GenericSkill skill = IndicatorReaders.Skill(body, SkillSlot.Primary);
            if (skill != null && NanoPistol.Accepts(skill.skillDef) && !(Weapon.StateOf(body) is EntityStates.DroneTech.Weapon.Paint.Paint))
            {
                current = skill.stock - 1;
                maximum = skill.maxStock - 1;
                return maximum > 0;
            }

            current = maximum = 0;
            return false;
        }
    }
}
