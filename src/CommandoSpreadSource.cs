/*
 * Reports spread for the Commando body. The Weapon machine's current state is checked in order:
 * Suppressive Fire gives its static maxSpread, Sabotage a pellet-fan envelope, and any other
 * bullet or projectile state goes through AttackSpread with the body's bloom. When none match, the
 * body's bloom angle is reported only if the primary skill is Double Tap or a subclass of it, a
 * check cached per skill reference. A body without a bloom curve is rejected, and a debug line is
 * written once per body.
 */
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Commando: Suppressive Fire uses its fixed maxSpread, Sabotage its pellet fan, other gun states their
    /// configured spread, and Double Tap the body bloom.
    /// </summary>
    internal sealed class CommandoSpreadSource : ISpreadSource
    {
        private const string CommandoBodyName = "CommandoBody";

        public bool LogSamples => false;

        /// <summary>
        /// Resolved lazily. It stays None and is retried until the catalog knows the name.
        /// </summary>
        private RoR2.BodyIndex _commandoBodyIndex = RoR2.BodyIndex.None;
        private readonly BodyStateMachine _weapon = new BodyStateMachine("Weapon");
        /// <summary>
        /// Together with _lastPrimaryIsDoubleTap, this caches the Double Tap check for the last
        /// primary SkillDef reference.
        /// </summary>
        private SkillDef _lastPrimarySkill;
        private bool _lastPrimaryIsDoubleTap;
        private CharacterBody _loggedBody;

        public bool CanHandle(RoR2.CharacterBody body)
        {
            return IsCommando(body);
        }

        public bool TrySample(RoR2.CharacterBody body, out SpreadSample sample)
        {
            sample = default;
            // The null-curve check also protects LogBodyOnce, which evaluates the curve without
            // checking it.
            if (!IsCommando(body) || body.spreadBloomCurve == null)
            {
                return false;
            }

            LogBodyOnce(body);

            float bloomDegrees = body.spreadBloomAngle;
            // FireBarrage and Sabotage are matched before the generic case, so their own rules
            // take precedence over AttackSpread.TryFromState.
            switch (_weapon.StateOf(body))
            {
                case FireBarrage _:
                    sample = new SpreadSample(FireBarrage.maxSpread, SpreadKind.Fixed, "Suppressive Fire");
                    return true;
                case Sabotage sabotage:
                    sample = new SpreadSample(SabotageEnvelope(sabotage), SpreadKind.Fixed, sabotage.GetType().Name);
                    return true;
                // The when clause both tests and fills sample. When it is false, sample is left at
                // default and control falls through to the Double Tap check.
                case EntityState current when AttackSpread.TryFromState(current, bloomDegrees, out sample):
                    return true;
            }

            // Reached for states with no rule of their own, so Double Tap's bloom is still shown
            // between shots.
            if (!PrimaryIsDoubleTap(body))
            {
                return false;
            }

            sample = new SpreadSample(bloomDegrees, SpreadKind.Bloom, "Double Tap");
            return true;
        }

        /// <summary>Worst-case angular distance from aim to farthest pellet, plus per-pellet maxSpread.</summary>
        private static float SabotageEnvelope(Sabotage sabotage)
        {
            float fan = 0f;
            // Max(1, count) guarantees at least one pass, so a zero count still yields yawSpread /
            // 2. For example, count 4 and yawSpread 10 give yaws 15, 5, -5 and -15, so fan is 15.
            for (int i = 0; i < Mathf.Max(1, sabotage.projectileCount); i++)
            {
                float yaw = (sabotage.projectileCount / 2f - i) * sabotage.yawSpread - sabotage.yawSpread / 2f;
                fan = Mathf.Max(fan, Mathf.Abs(yaw));
            }

            // Per-pellet maxSpread adds on top; with maxSpread 2, the example above gives 17
            // degrees.
            return fan + sabotage.maxSpread;
        }

        private bool IsCommando(RoR2.CharacterBody body)
        {
            if (_commandoBodyIndex == RoR2.BodyIndex.None)
            {
                _commandoBodyIndex = RoR2.BodyCatalog.FindBodyIndex(CommandoBodyName);
                if (_commandoBodyIndex == RoR2.BodyIndex.None)
                {
                    return false;
                }
            }

            return body.bodyIndex == _commandoBodyIndex;
        }

        /// <summary>FirePistol2 (Double Tap) and its subclasses count as Double Tap.</summary>
        private bool PrimaryIsDoubleTap(RoR2.CharacterBody body)
        {
            RoR2.GenericSkill primary = body.skillLocator ? body.skillLocator.primary : null;
            SkillDef current = primary ? primary.skillDef : null;
            if (current == null)
            {
                return false;
            }

            if (current != _lastPrimarySkill)
            {
                _lastPrimarySkill = current;
                System.Type stateType = current.activationState.stateType;
                // Subclasses of FirePistol2 also count, and a skill with no activation state type
                // counts as not Double Tap.
                _lastPrimaryIsDoubleTap = stateType != null && typeof(FirePistol2).IsAssignableFrom(stateType);
            }

            return _lastPrimaryIsDoubleTap;
        }

        private void LogBodyOnce(RoR2.CharacterBody body)
        {
            // Only the body reference is compared, so changing the primary skill on the same body
            // writes no new line.
            if (_loggedBody == body)
            {
                return;
            }

            _loggedBody = body;

            string vanillaCrosshair = "none";
            GameObject prefab = body.defaultCrosshairPrefab;
            // The vanilla crosshair's maxSpreadAngle is logged for comparison only when the prefab
            // has a CrosshairController.
            if (prefab && prefab.TryGetComponent(out CrosshairController vanilla))
            {
                vanillaCrosshair = $"{prefab.name} maxSpreadAngle {vanilla.maxSpreadAngle:0.###}";
            }

            AnimationCurve curve = body.spreadBloomCurve;
            Plugin.Log.LogDebug(
                $"[Spread] Commando source active: Double Tap spread {curve.Evaluate(0f):0.###} deg with no bloom, " +
                $"{curve.Evaluate(1f):0.###} deg at full bloom, decay {body.spreadBloomDecayTime:0.###} s; " +
                $"Suppressive Fire fixed {FireBarrage.maxSpread:0.###} deg; vanilla crosshair: {vanillaCrosshair}.");
        }
    }
}
