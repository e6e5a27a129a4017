/*
 * Gives MUL-T's spread through AttackSpread. It tries first the state running on the Weapon
 * machine, then the activation state configured on the primary skill. Bloom is read once per call
 * and passed to both lookups. The body index is looked up lazily in CanHandle and retried until
 * BodyCatalog knows ToolbotBody.
 */
using EntityStates;
using RoR2;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// MUL-T: the gun state running on its Weapon machine, otherwise the configured spread of the active
    /// primary weapon's activation state.
    /// </summary>
    internal sealed class ToolbotSpreadSource : ISpreadSource
    {
        private const string ToolbotBodyName = "ToolbotBody";

        public bool LogSamples => true;

        private RoR2.BodyIndex _toolbotBodyIndex = RoR2.BodyIndex.None;
        private readonly BodyStateMachine _weapon = new BodyStateMachine("Weapon");

        public bool CanHandle(CharacterBody body)
        {
            if (_toolbotBodyIndex == RoR2.BodyIndex.None)
            {
                _toolbotBodyIndex = BodyCatalog.FindBodyIndex(ToolbotBodyName);
                if (_toolbotBodyIndex == RoR2.BodyIndex.None)
                {
                    return false;
                }
            }

            return body.bodyIndex == _toolbotBodyIndex;
        }

        public bool TrySample(CharacterBody body, out SpreadSample sample)
        {
            float bloomDegrees = body.spreadBloomAngle;
            // A live gun state that AttackSpread recognises takes precedence over the configured
            // fallback.
            if (_weapon.StateOf(body) is EntityState state && AttackSpread.TryFromState(state, bloomDegrees, out sample))
            {
                return true;
            }

            // Unity's bool conversion is false for destroyed objects as well as null, so a missing
            // locator or primary skips the fallback.
            GenericSkill primary = body.skillLocator ? body.skillLocator.primary : null;
            // Without a matching live state, spread comes from the state type the primary skill
            // enters on activation.
            System.Type stateType = primary && primary.skillDef != null ? primary.skillDef.activationState.stateType : null;
            if (stateType != null && AttackSpread.TryFromConfiguredState(stateType, bloomDegrees, out sample))
            {
                return true;
            }

            sample = default;
            return false;
        }
    }
}
