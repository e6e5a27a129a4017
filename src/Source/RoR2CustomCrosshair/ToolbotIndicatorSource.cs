using EntityStates.Toolbot;
using RoR2;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// MUL-T: the Scrap Launcher's stock as a count and the Rebar Puncher's readiness as progress, for its active
    /// weapon and, in Power Mode, its second one. Channels are packed in that order.
    /// </summary>
    internal sealed class ToolbotIndicatorSource : IIndicatorSource
    {
        private const string ToolbotBodyName = "ToolbotBody";

        private static readonly BodyStateMachine Body = new BodyStateMachine("Body");
        private static readonly IndicatorReaders.SkillMatcher ScrapLauncher = new IndicatorReaders.SkillMatcher(new[] { typeof(FireGrenadeLauncher) });
        private static readonly IndicatorReaders.SkillMatcher RebarPuncher = new IndicatorReaders.SkillMatcher(new[] { typeof(FireSpear) });

        private BodyIndex _bodyIndex = BodyIndex.None;

        public bool CanHandle(CharacterBody body)
        {
            if (_bodyIndex == BodyIndex.None)
            {
                _bodyIndex = BodyCatalog.FindBodyIndex(ToolbotBodyName);
                if (_bodyIndex == BodyIndex.None)
                {
                    return false;
                }
            }

            return body.bodyIndex == _bodyIndex;
        }

        public void Sample(CharacterBody body, IndicatorFrame frame)
        {
            GenericSkill[] weapons =
            {
                IndicatorReaders.Skill(body, SkillSlot.Primary),
                Body.StateOf(body) is ToolbotDualWieldBase powerMode ? powerMode.primary2Slot : null
            };

            int count = 0;
            int progress = 0;
            foreach (GenericSkill weapon in weapons)
            {
                if (weapon == null)
                {
                    continue;
                }

                if (ScrapLauncher.Accepts(weapon.skillDef))
                {
                    frame.SetCount(count++, new CountIndicatorState(weapon.stock, weapon.maxStock));
                }
                else if (RebarPuncher.Accepts(weapon.skillDef))
                {
                    bool ready = weapon.stock >= 1;
                    float recharged = weapon.finalRechargeInterval > 0f
                        ? 1f - weapon.cooldownRemaining / weapon.finalRechargeInterval
                        : 0f;
                    frame.SetProgress(progress++, new ProgressIndicatorState(ready ? 1f : recharged, ready));
                }
            }
        }
    }
}
