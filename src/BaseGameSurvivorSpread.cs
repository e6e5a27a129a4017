/*
 * Builds one TableSpreadSource per vanilla survivor. Each names a body, the state machines to
 * inspect and a list of attack rules keyed by state type. Rules mark attacks as bloom, fixed or no
 * spread. Fixed rules take a function that computes degrees from the game's static fields, and the
 * Captain shotgun rule builds its sample from the body. Mercenary gets an empty rule list.
 */
using EntityStates;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Vanilla survivor spread rules, one table per survivor.
    /// </summary>
    internal static class BaseGameSurvivorSpread
    {
        /// <summary>
        /// Each call returns a new array of new sources. Bandit and Commando are not in this list.
        /// </summary>
        internal static ISpreadSource[] Create()
        {
            return new ISpreadSource[]
            {
                Huntress(),
                Engineer(),
                Artificer(),
                Mercenary(),
                Rex(),
                Loader(),
                Acrid(),
                Captain()
            };
        }

        private static ISpreadSource Huntress()
        {
            // Every Huntress rule is no-spread, covering homing, straight and world-targeted
            // attacks.
            return new TableSpreadSource("Huntress", "HuntressBody", new[] { "Weapon", "Body" }, new[]
            {
                AttackRule.None(typeof(EntityStates.Huntress.HuntressWeapon.FireSeekingArrow), "Strafe/Flurry (homing arrow)"),
                AttackRule.None(typeof(EntityStates.Huntress.HuntressWeapon.ThrowGlaive), "Laser Glaive (homing orb)"),
                AttackRule.None(typeof(EntityStates.Huntress.HuntressWeapon.ThrowCycloneKickable), "Cyclone (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Huntress.ArrowRain), "Arrow Rain (world-targeted)")
            });
        }

        private static ISpreadSource Engineer()
        {
            // Grenade charging and firing both use the bloom rule. The laser cutter's entry state
            // and its main state are separate types, so both are listed.
            return new TableSpreadSource("Engineer", "EngiBody", new[] { "Weapon" }, new[]
            {
                AttackRule.Bloom(typeof(EntityStates.Engi.EngiWeapon.ChargeGrenades), "Bouncing Grenades (charging)"),
                AttackRule.Bloom(typeof(EntityStates.Engi.EngiWeapon.FireGrenades), "Bouncing Grenades"),
                AttackRule.None(typeof(EntityStates.Engi.EngiWeapon.EnterEngiLaserCutter), "Laser Cutter (zero-spread beam)"),
                AttackRule.None(typeof(EntityStates.Engi.EngiWeapon.EngiLaserCutter), "Laser Cutter (zero-spread beam)"),
                AttackRule.None(typeof(EntityStates.Engi.EngiWeapon.FireMines), "Mine/Bubble Shield (straight throw)"),
                AttackRule.None(typeof(EntityStates.Engi.EngiMissilePainter.Fire), "Thermal Harpoons (homing)")
            });
        }

        private static ISpreadSource Artificer()
        {
            // Earth shards carry the only fixed rule here. Its lambda reads static fields when
            // invoked; for example, maxSpread 10 and maxNoise 2 give 10 * 0.5 + 2 = 7 degrees.
            return new TableSpreadSource("Artificer", "MageBody", new[] { "Weapon", "Body" }, new[]
            {
                AttackRule.None(typeof(EntityStates.Mage.Weapon.FireFireBolt), "Flame/Plasma Bolt (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Mage.Weapon.BaseChargeBombState), "Nano-Bomb/Spear charging (charge does not change aim)"),
                AttackRule.None(typeof(EntityStates.Mage.Weapon.BaseThrowBombState), "Nano-Bomb/Spear (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Mage.Weapon.Flamethrower), "Flamethrower (zero-spread beam)"),
                // Half the fan angle plus the per-shard noise.
                AttackRule.Fixed(typeof(EntityStates.Mage.Weapon.FireEarthShards), "Earth shards (fan + noise)",
                    () => EntityStates.Mage.Weapon.FireEarthShards.maxSpread * 0.5f
                          + EntityStates.Mage.Weapon.FireEarthShards.maxNoise)
            });
        }

        private static ISpreadSource Mercenary()
        {
            // Passes an empty rule array, so no Mercenary state is mapped to a spread.
            return new TableSpreadSource("Mercenary", "MercBody", new[] { "Weapon", "Body" }, System.Array.Empty<AttackRule>());
        }

        private static ISpreadSource Rex()
        {
            // The syringe rule receives SyringeFanDegrees as a method group rather than a
            // precomputed number. AimThrowableBase also appears in Captain's table under a
            // different label.
            return new TableSpreadSource("REX", "TreebotBody", new[] { "Weapon" }, new[]
            {
                AttackRule.Fixed(typeof(EntityStates.Treebot.Weapon.FireSyringe), "DIRECTIVE: Inject (fixed yaw fan)", SyringeFanDegrees),
                AttackRule.None(typeof(EntityStates.Treebot.Weapon.ChargeSonicBoom), "Sonic Boom (area cone)"),
                AttackRule.None(typeof(EntityStates.Treebot.Weapon.FireSonicBoom), "Sonic Boom (area cone)"),
                AttackRule.None(typeof(EntityStates.AimThrowableBase), "Mortar/throw (world-targeted)"),
                AttackRule.None(typeof(EntityStates.Treebot.TreebotFireFruitSeed), "DIRECTIVE: Harvest (straight projectile)"),
                AttackRule.None(typeof(EntityStates.FireFlower2), "Tangling Growth (world-targeted)")
            });
        }

        private static ISpreadSource Loader()
        {
            // Four machines are named, more than for any other survivor here.
            return new TableSpreadSource("Loader", "LoaderBody", new[] { "Weapon", "Hook", "Pylon", "Body" }, new[]
            {
                AttackRule.None(typeof(EntityStates.Loader.FireHook), "Grapple (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Loader.ThrowPylon), "M551 Pylon (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Loader.BaseChargeFist), "Gauntlet charging (charge does not change aim)")
            });
        }

        private static ISpreadSource Acrid()
        {
            // Both Acrid rules are no-spread, straight attacks.
            return new TableSpreadSource("Acrid", "CrocoBody", new[] { "Weapon", "Mouth", "Body" }, new[]
            {
                AttackRule.None(typeof(EntityStates.Croco.FireSpit), "Neurotoxin/Epidemic (straight projectile)"),
                AttackRule.None(typeof(EntityStates.Croco.Breath), "Breath (straight projectile)")
            });
        }

        private static ISpreadSource Captain()
        {
            // The shotgun rule is built directly with an AttackEnvelope whose lambda ignores the
            // state and reads only the body.
            return new TableSpreadSource("Captain", "CaptainBody", new[] { "Weapon", "Skillswap" }, new[]
            {
                new AttackRule(typeof(EntityStates.Captain.Weapon.ChargeCaptainShotgun), new AttackEnvelope(
                    (state, body) => CaptainShotgunEnvelope(body))),
                AttackRule.None(typeof(EntityStates.Captain.Weapon.FireTazer), "Power Tazer (straight projectile)"),
                AttackRule.None(typeof(EntityStates.AimThrowableBase), "Orbital Probe (world-targeted)"),
                AttackRule.None(typeof(EntityStates.Captain.Weapon.CallSupplyDropBase), "Supply Beacon (world-targeted)")
            });
        }

        /// <summary>Spread comes from the serialized FireCaptainShotgun config; the body bloom is the fallback.</summary>
        private static SpreadSample CaptainShotgunEnvelope(RoR2.CharacterBody body)
        {
            // The fire state's configuration is read while charging, so the spread shown before
            // the shot uses the shot's own settings.
            EntityStates.Captain.Weapon.FireCaptainShotgun shot
                = AttackSpread.Configured<EntityStates.Captain.Weapon.FireCaptainShotgun>(
                    typeof(EntityStates.Captain.Weapon.FireCaptainShotgun));
            // If the fire state could not be instantiated, the raw body bloom is reported instead,
            // still tagged as bloom.
            return shot != null
                ? AttackSpread.Bullet(shot, body.spreadBloomAngle, "Vulcan Shotgun (charging)")
                : new SpreadSample(body.spreadBloomAngle, SpreadKind.Bloom, "Vulcan Shotgun (charging)");
        }

        /// <summary>
        /// Largest yaw offset of the syringe fan: FloorToInt(i - (count-1)/2) * totalYawSpread/(count-1)
        /// over every projectile.
        /// </summary>
        private static float SyringeFanDegrees()
        {
            // Fewer than two projectiles means no fan, and it avoids dividing by zero in count -
            // 1.
            int count = EntityStates.Treebot.Weapon.FireSyringe.projectileCount;
            if (count < 2)
            {
                return 0f;
            }

            float max = 0f;
            for (int i = 0; i < count; i++)
            {
                // Flooring makes an even count lopsided. For example, count 4 and totalYawSpread
                // 10 give offsets -6.67, -3.33, 0 and 3.33, so the maximum 6.67 comes from the
                // first projectile; count 3 gives -5, 0 and 5.
                float yaw = Mathf.FloorToInt(i - (count - 1) / 2f) / (float)(count - 1)
                            * EntityStates.Treebot.Weapon.FireSyringe.totalYawSpread;
                max = Mathf.Max(max, Mathf.Abs(yaw));
            }

            return max;
        }
    }
}
