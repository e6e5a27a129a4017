/*
 * Reports spread for the Bandit2 body. The Weapon machine's current state is checked first. A
 * revolver shot gives its fixed maxSpread, a revolver prep gives the maxSpread of the shot it
 * leads to (read from a cached configured instance), and the shiv gives an explicit no-spread
 * sample. Otherwise the primary skill's activation state type picks a shotgun or rifle
 * description, cached per skill and per state type, whose envelope combines that weapon's
 * configuration with the body's current bloom angle. A debug line is written once per change of
 * body or weapon.
 */
using EntityStates;
using EntityStates.Bandit2.Weapon;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Bandit2 primary fire: revolver, the shotgun variants and the rifle.
    /// The current primary skill decides the weapon and survives holstering and state changes.
    /// </summary>
    internal sealed class BanditSpreadSource : ISpreadSource
    {
        private const string BanditBodyName = "Bandit2Body";

        public bool LogSamples => false;

        /// <summary>
        /// Resolved lazily from the body catalog. It stays None and is retried on each call until
        /// the catalog knows the name.
        /// </summary>
        private RoR2.BodyIndex _banditBodyIndex = RoR2.BodyIndex.None;
        /// <summary>
        /// Only the machine named Weapon is tracked; its state drives the revolver, prep and shiv
        /// cases.
        /// </summary>
        private readonly BodyStateMachine _weaponMachine = new BodyStateMachine("Weapon");
        /// <summary>
        /// Holds the last primary SkillDef seen. A different reference triggers a new weapon
        /// lookup, and _lastWeapon holds that lookup's result.
        /// </summary>
        private SkillDef _lastPrimarySkill;
        private Weapon _lastWeapon;
        /// <summary>
        /// Body and weapon of the last debug line, compared so the line is written only when either
        /// changes.
        /// </summary>
        private RoR2.CharacterBody _loggedBody;
        private Weapon _loggedWeapon;
        /// <summary>
        /// Keyed by state type. It also stores null for types that are neither shotgun nor rifle,
        /// or whose configuration could not be read, so those types are not inspected again.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Type, Weapon> _weapons
            = new System.Collections.Generic.Dictionary<System.Type, Weapon>();

        public bool CanHandle(RoR2.CharacterBody body)
        {
            if (_banditBodyIndex == RoR2.BodyIndex.None)
            {
                _banditBodyIndex = RoR2.BodyCatalog.FindBodyIndex(BanditBodyName);
                if (_banditBodyIndex == RoR2.BodyIndex.None)
                {
                    // Returns false without caching anything, so a later call can still resolve
                    // the index once the catalog has it.
                    return false;
                }
            }

            return body.bodyIndex == _banditBodyIndex;
        }

        public bool TrySample(RoR2.CharacterBody body, out SpreadSample sample)
        {
            sample = default;

            // These state cases come before the skill lookup, so during a revolver, prep or shiv
            // state the primary weapon is not consulted.
            switch (_weaponMachine.StateOf(body))
            {
                case BaseFireSidearmRevolverState revolver:
                    sample = new SpreadSample(revolver.maxSpread, SpreadKind.Fixed, revolver.GetType().Name);
                    return true;
                // Only the skull and reset preps map to a shot type. Any other prep subclass falls
                // through to the primary weapon.
                case BasePrepSidearmRevolverState prep when RevolverShotFor(prep) is BaseFireSidearmRevolverState revolverShot:
                    sample = new SpreadSample(revolverShot.maxSpread, SpreadKind.Fixed, revolverShot.GetType().Name);
                    return true;
                case Bandit2FireShiv _:
                    // The shiv returns true with an explicit no-spread sample rather than false.
                    sample = SpreadSample.None(nameof(Bandit2FireShiv));
                    return true;
            }

            // Reached for any state not matched above, so the primary weapon's envelope is
            // reported regardless of what the machine is doing.
            Weapon weapon = CurrentPrimary(body);
            if (weapon == null)
            {
                return false;
            }

            LogWeaponOnce(body, weapon);
            // Bloom is read from the body on each call, so the envelope follows the current bloom
            // while the weapon description stays cached.
            sample = new SpreadSample(weapon.EnvelopeDegrees(body.spreadBloomAngle), SpreadKind.Bloom, weapon.Name);
            return true;
        }

        /// <summary>The shot state that follows the given prep state, read from its serialized configuration.</summary>
        private static BaseFireSidearmRevolverState RevolverShotFor(BasePrepSidearmRevolverState prep)
        {
            System.Type shotType = null;
            if (prep is PrepSidearmSkullRevolver)
            {
                shotType = typeof(FireSidearmSkullRevolver);
            }
            else if (prep is PrepSidearmResetRevolver)
            {
                shotType = typeof(FireSidearmResetRevolver);
            }

            // The shot instance is cached by AttackSpread.Configured, so repeated prep frames do
            // not instantiate it again.
            return shotType != null ? AttackSpread.Configured<BaseFireSidearmRevolverState>(shotType) : null;
        }

        private Weapon CurrentPrimary(RoR2.CharacterBody body)
        {
            RoR2.GenericSkill primary = body.skillLocator ? body.skillLocator.primary : null;
            SkillDef current = primary ? primary.skillDef : null;
            if (current == null)
            {
                return null;
            }

            // This is a reference comparison: only a different SkillDef reruns the type lookup.
            if (current != _lastPrimarySkill)
            {
                _lastPrimarySkill = current;
                System.Type stateType = current.activationState.stateType;
                // A skill with no activation state type yields no weapon, and TrySample then
                // returns false.
                _lastWeapon = stateType != null ? WeaponFor(stateType) : null;
            }

            return _lastWeapon;
        }

        /// <summary>Subclasses of FireShotgun2 and Bandit2FireRifle count as that weapon.</summary>
        private Weapon WeaponFor(System.Type stateType)
        {
            // Cached nulls return here too, so an unsupported type is inspected only once.
            if (_weapons.TryGetValue(stateType, out Weapon cached))
            {
                return cached;
            }

            Weapon weapon = null;
            if (typeof(FireShotgun2).IsAssignableFrom(stateType))
            {
                FireShotgun2 shotgun = AttackSpread.Configured<FireShotgun2>(stateType);
                if (shotgun != null)
                {
                    // A fan counts only for multi-bullet shotguns. Its width is the larger of the
                    // min and max fixed yaw.
                    bool hasFan = shotgun.bulletCount > 1;
                    float fan = Mathf.Max(shotgun.minFixedSpreadYaw, shotgun.maxFixedSpreadYaw);
                    weapon = new Weapon(stateType.Name, shotgun, hasFan, fan);
                }
            }
            else if (typeof(Bandit2FireRifle).IsAssignableFrom(stateType))
            {
                Bandit2FireRifle rifle = AttackSpread.Configured<Bandit2FireRifle>(stateType);
                if (rifle != null)
                {
                    weapon = new Weapon(stateType.Name, rifle, hasFan: false, fanDegrees: 0f);
                }
            }

            // Null is stored as well, marking the type as unsupported.
            _weapons[stateType] = weapon;
            return weapon;
        }

        private void LogWeaponOnce(RoR2.CharacterBody body, Weapon weapon)
        {
            // Weapon does not override equality, so this compares the cached instances by
            // identity.
            if (_loggedBody == body && ReferenceEquals(_loggedWeapon, weapon))
            {
                return;
            }

            _loggedBody = body;
            _loggedWeapon = weapon;
            AnimationCurve curve = body.spreadBloomCurve;
            // Without a bloom curve both ends read 0, so the logged envelopes show the weapon's
            // spread with no bloom.
            float low = curve != null ? curve.Evaluate(0f) : 0f;
            float high = curve != null ? curve.Evaluate(1f) : 0f;
            Plugin.Log.LogDebug(
                $"[Spread] Bandit source active: primary '{_lastPrimarySkill?.skillName}' ({weapon.Name}), {weapon.Describe()}; " +
                $"bloom {low:0.###}..{high:0.###} deg, decay {body.spreadBloomDecayTime:0.###} s " +
                $"(attack speed scales decay: {body.spreadBloomDecayWithAttackSpeed}); " +
                $"envelope {weapon.EnvelopeDegrees(low):0.###} deg with no bloom, {weapon.EnvelopeDegrees(high):0.###} deg at full bloom.");
        }

        /// <summary>
        /// Pairs a state type name with its configured bullet state and the fan computed in
        /// WeaponFor.
        /// </summary>
        private sealed class Weapon
        {
            internal readonly string Name;
            private readonly GenericBulletBaseState _config;
            internal readonly float FanDegrees;
            internal readonly bool HasFan;

            internal Weapon(string name, GenericBulletBaseState config, bool hasFan, float fanDegrees)
            {
                Name = name;
                _config = config;
                HasFan = hasFan;
                FanDegrees = fanDegrees;
            }

            /// <summary>
            /// On the yaw axis the fan and the per-bullet spread add up; the pitch axis has only
            /// per-bullet spread. For example, maxSpread 1, bloom 2, fan 5, and both scales 1 give
            /// perBullet 3, cone (5 + 2) + 3 = 10 and pitch 3, so the result is 10.
            /// </summary>
            internal float EnvelopeDegrees(float bloom)
            {
                float perBullet = _config.maxSpread + bloom;
                // When a fan exists, bloom widens the fan as well as each bullet.
                float cone = (HasFan ? FanDegrees + bloom : 0f) + perBullet * _config.spreadYawScale;
                return Mathf.Max(cone, perBullet * _config.spreadPitchScale);
            }

            internal string Describe()
            {
                return $"{_config.bulletCount} bullet(s), maxSpread {_config.maxSpread:0.###}, " +
                       $"yaw x{_config.spreadYawScale:0.###}, pitch x{_config.spreadPitchScale:0.###}, " +
                       $"fan {(HasFan ? $"+/-{FanDegrees:0.###} deg + bloom" : "none")}";
            }
        }
    }
}
