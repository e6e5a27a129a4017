/*
 * Reports MUL-T's weapon indicators by handing both calls to a TableIndicatorSource built from two
 * progress rules and two count rules. Each reader is built around a weapon picker. One picker
 * takes the primary slot. The other takes the second slot held by the ToolbotDualWieldBase state
 * on the Body machine. A reader reports only when its slot's skill definition passes its matcher,
 * so each weapon's value comes from whichever slot holds it.
 */
using System;
using EntityStates.Toolbot;
using RoR2;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// MUL-T: the Scrap Launcher's stock as a count and the Rebar Puncher's readiness as progress, for its active
    /// weapon and, in Power Mode, its second one. A table like the other survivors', so channels pack the same way.
    /// </summary>
    internal sealed class ToolbotIndicatorSource : IIndicatorSource
    {
        /// <summary>
        /// Static and shared by every instance; the Power Mode picker reads this machine's current
        /// state.
        /// </summary>
        private static readonly BodyStateMachine Body = new BodyStateMachine("Body");
        private static readonly IndicatorReaders.SkillMatcher ScrapLauncher = new IndicatorReaders.SkillMatcher(new[] { typeof(FireGrenadeLauncher) });
        private static readonly IndicatorReaders.SkillMatcher RebarPuncher = new IndicatorReaders.SkillMatcher(new[] { typeof(FireSpear) });

        private readonly TableIndicatorSource _table = new TableIndicatorSource("MUL-T", "ToolbotBody", new[]
        {
            new ProgressRule("Rebar Puncher readiness", Readiness(ActiveWeapon)),
            new ProgressRule("Rebar Puncher readiness (Power Mode)", Readiness(PowerModeWeapon)),
        }, new[]
        {
            new CountRule("Scrap Launcher stock", Stock(ActiveWeapon)),
            new CountRule("Scrap Launcher stock (Power Mode)", Stock(PowerModeWeapon)),
        });

        public bool CanHandle(CharacterBody body) => _table.CanHandle(body);

        public void Sample(CharacterBody body, IndicatorFrame frame) => _table.Sample(body, frame);

        private static GenericSkill ActiveWeapon(CharacterBody body) => IndicatorReaders.Skill(body, SkillSlot.Primary);

        /// <summary>
        /// Outside Power Mode the Body state is not a ToolbotDualWieldBase, so this gives null and
        /// both Power Mode readers report nothing.
        /// </summary>
        private static GenericSkill PowerModeWeapon(CharacterBody body)
            => Body.StateOf(body) is ToolbotDualWieldBase powerMode ? powerMode.primary2Slot : null;

        /// <summary>
        /// Returns a new reader per picker, so one body of code serves both the active slot and the
        /// Power Mode slot.
        /// </summary>
        private static CountReader Stock(Func<CharacterBody, GenericSkill> weapon) => (CharacterBody body, out int current, out int maximum) =>
        {
            GenericSkill skill = weapon(body);
            if (skill != null && ScrapLauncher.Accepts(skill.skillDef))
            {
                current = skill.stock;
                maximum = skill.maxStock;
                return true;
            }

            // An empty slot or another weapon gives zero for both counts and false.
            current = maximum = 0;
            return false;
        };

        /// <summary>Ready at one stock, else how far the recharge has run.</summary>
        private static ProgressReader Readiness(Func<CharacterBody, GenericSkill> weapon) => (CharacterBody body, out float progress, out bool ready) =>
        {
            GenericSkill skill = weapon(body);
            if (skill != null && RebarPuncher.Accepts(skill.skillDef))
            {
                ready = skill.stock >= 1;
                // Example: no stock, a 2 s interval and 0.5 s remaining give 1 - 0.5/2 = 0.75. A
                // zero or negative interval gives 0 rather than dividing by it.
                progress = ready ? 1f
                    : skill.finalRechargeInterval > 0f ? 1f - skill.cooldownRemaining / skill.finalRechargeInterval : 0f;
                return true;
            }

            progress = 0f;
            ready = false;
            return false;
        };
    }
}
