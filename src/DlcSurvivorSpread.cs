/*
 * Builds spread sources for nine expansion survivor bodies, each a TableSpreadSource that pairs a
 * display name and a body name with a list of entity-state rules. A rule maps one entity-state
 * type to one of four things: no spread, a Bloom cone, a Fixed cone, or an envelope delegate. The
 * delegate reads the running state and the CharacterBody and returns a SpreadSample in degrees.
 * Bloom samples add to or scale the body's current spreadBloomAngle, so they change as the body
 * fires. Fixed samples read a cone value that the state or its type carries. HudCrosshairDriver
 * appends the array after the base-game sources.
 */
using RoR2;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Spread sources for the expansion survivors, one table of attack rules per survivor body.
    /// </summary>
    internal static class DlcSurvivorSpread
    {
        /// <summary>
        /// Builds a new array on every call. Order counts against other sources, because the
        /// resolver keeps the first source whose CanHandle accepts a body.
        /// </summary>
        internal static ISpreadSource[] Create()
        {
            return new ISpreadSource[]
            {
                Railgunner(),
                VoidFiend(),
                Seeker(),
                FalseSon(),
                Chef(),
                Drifter(),
                DroneTech(),
                Acolyte(),
                Enforcer()
            };
        }

        private static ISpreadSource Railgunner()
        {
            // The pistol cone is the state's base inaccuracy plus the current bloom. For example,
            // 1 degree of base inaccuracy with 2 degrees of bloom gives a 3 degree Bloom sample.
            // The cast relies on the envelope being called only for a FirePistol state. The charge
            // and mine states map to zero spread.
            return new TableSpreadSource("Railgunner", "RailgunnerBody",
                new[] { "Weapon", "WeaponMine" },
                new AttackRule[]
                {
                    new AttackRule(typeof(EntityStates.Railgunner.Weapon.FirePistol),
                        new AttackEnvelope((state, body) =>
                            new SpreadSample(((EntityStates.Railgunner.Weapon.FirePistol)state).baseInaccuracyDegrees + body.spreadBloomAngle,
                                SpreadKind.Bloom, "M99 pistol"))),
                    AttackRule.None(typeof(EntityStates.Railgunner.Weapon.BaseWindupSnipe), "Supercharge/Cryocharge windup (zero-spread shot)"),
                    AttackRule.None(typeof(EntityStates.Railgunner.Weapon.BaseChargeSnipe), "Supercharge/Cryocharge charging (no shot)"),
                    AttackRule.None(typeof(EntityStates.Railgunner.Weapon.BaseFireMine), "Mine (straight throw)")
                });
        }

        private static ISpreadSource VoidFiend()
        {
            // Corrupted Drown reports the firing state's maxSpread as a Fixed cone. Its charge
            // state reuses the configured fire state's maxSpread through CorruptBeamEnvelope.
            // Corrupted Flood adds the disk state's spread to the body's bloom; for example, 1.5
            // degrees of bloom plus a spread of 2 gives a 3.5 degree Bloom sample.
            return new TableSpreadSource("Void Fiend", "VoidSurvivorBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    AttackRule.Bloom(typeof(EntityStates.VoidSurvivor.Weapon.FireHandBeam), "Drown"),
                    new AttackRule(typeof(EntityStates.VoidSurvivor.Weapon.FireCorruptHandBeam),
                        new AttackEnvelope((state, body) =>
                            new SpreadSample(((EntityStates.VoidSurvivor.Weapon.FireCorruptHandBeam)state).maxSpread,
                                SpreadKind.Fixed, "Corrupted Drown"))),
                    new AttackRule(typeof(EntityStates.VoidSurvivor.Weapon.ChargeCorruptHandBeam),
                        new AttackEnvelope((state, body) => CorruptBeamEnvelope())),
                    AttackRule.None(typeof(EntityStates.VoidSurvivor.Weapon.ChargeMegaBlaster), "Flood charging (zero-spread shot)"),
                    AttackRule.None(typeof(EntityStates.VoidSurvivor.Weapon.ReadyMegaBlaster), "Flood charged (zero-spread shot)"),
                    AttackRule.None(typeof(EntityStates.VoidSurvivor.Weapon.FireMegaBlasterBase), "Flood (zero-spread projectile)"),
                    new AttackRule(typeof(EntityStates.VoidSurvivor.Weapon.FireCorruptDisks),
                        new AttackEnvelope((state, body) =>
                            new SpreadSample(body.spreadBloomAngle + ((EntityStates.VoidSurvivor.Weapon.FireCorruptDisks)state).spread,
                                SpreadKind.Bloom, "Corrupted Flood")))
                });
        }

        /// <summary>
        /// Charging corrupt beam: the configured fire state's maximum spread.
        /// </summary>
        private static SpreadSample CorruptBeamEnvelope()
        {
            // There is no fire-state instance while charging, so the value is read from the fire
            // state as configured for its type.
            EntityStates.VoidSurvivor.Weapon.FireCorruptHandBeam fire =
                AttackSpread.Configured<EntityStates.VoidSurvivor.Weapon.FireCorruptHandBeam>(typeof(EntityStates.VoidSurvivor.Weapon.FireCorruptHandBeam));
            // With no configured instance, the sample is zero degrees of kind Zero, and its
            // context marks it as unconfigured.
            if (fire == null)
            {
                return SpreadSample.None("Corrupted Drown (charging, unconfigured)");
            }
            return new SpreadSample(fire.maxSpread, SpreadKind.Fixed, "Corrupted Drown (charging)");
        }

        private static ISpreadSource Seeker()
        {
            // Every listed Seeker state maps to zero spread.
            return new TableSpreadSource("Seeker", "SeekerBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    AttackRule.None(typeof(EntityStates.Seeker.SpiritPunch), "Spirit Punch (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.Seeker.SoulSearch), "Soul Search (homing)"),
                    AttackRule.None(typeof(EntityStates.Seeker.UnseenHand), "Unseen Hand (world-targeted)"),
                    AttackRule.None(typeof(EntityStates.Seeker.BaseChargePalmBlast),
                        "Palm Blast charging (charge does not change aim)"),
                    AttackRule.None(typeof(EntityStates.Seeker.BaseFirePalmBlast), "Palm Blast (no spread)")
                });
        }

        private static ISpreadSource FalseSon()
        {
            // All eight listed False Son states map to zero spread. They cover projectiles, the
            // club charge, beams and world-targeted aim.
            return new TableSpreadSource("False Son", "FalseSonBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    AttackRule.None(typeof(EntityStates.FalseSon.LunarSpikes), "Lunar Spikes/Stake (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.LunarSpikesShotgun), "Lunar Spikes shotgun (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.ClubSwing3), "Club charge (melee)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.LaserFather), "Laser of the Father charging (zero-spread beam)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.LaserFatherCharged), "Laser of the Father (zero-spread beam)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.LaserFatherBurstPrep), "Laser Burst windup (zero-spread beam)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.LaserFatherBurst), "Laser Burst (zero-spread beam)"),
                    AttackRule.None(typeof(EntityStates.FalseSon.MeridiansWillAim), "Meridian's Will (world-targeted)")
                });
        }

        private static ISpreadSource Chef()
        {
            // Sear passes a delegate that reads the static maxSpread when it is called. Glaze adds
            // the static xDeviationSpread to the current bloom; for example, 0.5 degrees of bloom
            // plus 2 gives 2.5.
            return new TableSpreadSource("CHEF", "ChefBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    AttackRule.None(typeof(EntityStates.Chef.Dice), "Dice (straight projectile)"),
                    AttackRule.Fixed(typeof(EntityStates.Chef.Sear), "Sear",
                        () => EntityStates.Chef.Sear.maxSpread),
                    AttackRule.None(typeof(EntityStates.Chef.IceBox), "Ice Box (straight projectiles)"),
                    new AttackRule(typeof(EntityStates.Chef.Glaze), new AttackEnvelope((state, body) =>
                        new SpreadSample(body.spreadBloomAngle + EntityStates.Chef.Glaze.xDeviationSpread,
                            SpreadKind.Bloom, "Glaze"))),
                    AttackRule.None(typeof(EntityStates.Chef.RolyPoly), "Roll charge (no aim)")
                });
        }

        private static ISpreadSource Drifter()
        {
            // Both cone states report their own instance's shotgunConeAngle as a Fixed sample, so
            // bloom does not affect them. AimThrowableBase also appears in the Acolyte table, but
            // each table is built for its own body name.
            return new TableSpreadSource("Drifter", "DrifterBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    new AttackRule(typeof(EntityStates.Drifter.AimMagicBag), new AttackEnvelope((state, body) =>
                        new SpreadSample(((EntityStates.Drifter.AimMagicBag)state).shotgunConeAngle,
                            SpreadKind.Fixed, "Cleanup (pellet cone)"))),
                    new AttackRule(typeof(EntityStates.Drifter.Cleanup), new AttackEnvelope((state, body) =>
                        new SpreadSample(((EntityStates.Drifter.Cleanup)state).shotgunConeAngle,
                            SpreadKind.Fixed, "Cleanup classic (pellet cone)"))),
                    AttackRule.None(typeof(EntityStates.AimThrowableBase), "Throw (world-targeted)"),
                    AttackRule.None(typeof(EntityStates.Drifter.AimRepossess), "Repossess (targeted)")
                });
        }

        private static ISpreadSource DroneTech()
        {
            // Every listed Drone Tech state maps to zero spread. The paint entry names a base
            // state type.
            return new TableSpreadSource("Drone Tech", "DroneTechBody",
                new[] { "Weapon", "Shield" },
                new AttackRule[]
                {
                    AttackRule.None(typeof(EntityStates.DroneTech.Weapon.Activate), "Command (targeted)"),
                    AttackRule.None(typeof(EntityStates.DroneTech.Weapon.ThrowDroneBall), "Drone ball (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.DroneTech.Weapon.ShieldFormation), "Shield formation (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.DroneTech.Weapon.FireShield), "Shield (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.DroneTech.Weapon.Paint.BaseDroneHeadbuttPaintState), "Headbutt paint (lock-on)")
                });
        }

        private static ISpreadSource Acolyte()
        {
            // Soul Jar uses the same AimThrowableBase state type that the Drifter table lists.
            return new TableSpreadSource("Acolyte", "AcolyteBody",
                new[] { "Weapon", "Body" },
                new AttackRule[]
                {
                    AttackRule.None(typeof(EntityStates.Acolyte.BolaWhip), "Bola (straight projectile)"),
                    AttackRule.None(typeof(EntityStates.Acolyte.Weapon.AimSacrifice), "Sacrifice (lock-on)"),
                    AttackRule.None(typeof(EntityStates.AimThrowableBase), "Soul Jar (world-targeted)")
                });
        }

        private static ISpreadSource Enforcer()
        {
            // The single rule takes ShieldedShotgunEnvelope as a method group instead of a lambda,
            // because its computation needs several steps.
            return new TableSpreadSource("Enforcer", "Enforcer2Body",
                new[] { "Reload", "Weapon", "Body", "Shield" },
                new AttackRule[]
                {
                    new AttackRule(typeof(EntityStates.Enforcer.FireRiotShotgunShielded),
                        ShieldedShotgunEnvelope)
                });
        }

        /// <summary>
        /// Scales the bloom angle by the shotgun's maxSpread and by the larger of its yaw and pitch
        /// scales, so the sample bounds the wider axis. For example, bloom 2, maxSpread 3, yaw
        /// scale 1 and pitch scale 0.5 give 2 * 3 * 1 = 6 degrees.
        /// </summary>
        private static SpreadSample ShieldedShotgunEnvelope(
            EntityStates.EntityState state,
            CharacterBody body)
        {
            EntityStates.Enforcer.FireRiotShotgunShielded shotgun =
                (EntityStates.Enforcer.FireRiotShotgunShielded)state;
            float scale = Mathf.Max(shotgun.spreadYawScale, shotgun.spreadPitchScale);
            float bloomAngle = body.spreadBloomAngle;
            AnimationCurve curve = body.spreadBloomCurve;
            // When the state has no outer machine, the bloom of the shot is estimated instead. The
            // current bloom is mapped to a 0..1 position by dividing it by the curve's value at 1.
            // The shot's bulletSpreadBloom is added, and the curve is read at the clamped sum. For
            // example, an endpoint of 4 and a bloom of 1 give 0.25; adding 0.5 reads the curve at
            // 0.75. A missing or empty curve keeps the current bloom.
            if (state.outer == null && curve != null && curve.length > 0)
            {
                float endpoint = curve.Evaluate(1f);
                // A non-positive endpoint cannot serve as a divisor, so the starting position
                // falls back to 0.
                float captureBloom = endpoint > 0f ? Mathf.Clamp01(bloomAngle / endpoint) : 0f;
                bloomAngle = curve.Evaluate(Mathf.Clamp01(captureBloom + shotgun.bulletSpreadBloom));
            }
            return new SpreadSample(bloomAngle * shotgun.maxSpread * scale,
                SpreadKind.Bloom, "Riot shotgun (shielded)");
        }
    }
}
