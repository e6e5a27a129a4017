/*
 * Turns an entity state into a spread sample: bullet states give their maxSpread plus the current
 * bloom, scaled by the larger of their yaw and pitch scales and tagged as bloom; projectile states
 * give their fixed maxSpread; any other state yields no sample. A type-keyed cache holds one
 * instantiated instance per state type, so callers can read a state's serialized settings without
 * running it. A failed instantiation is cached as null, so each type is tried and logged at most
 * once. The second class remembers the named state machine found on the last body it was given and
 * returns that machine's current state.
 */
using EntityStates;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Converts a gun state into angular spread.
    /// </summary>
    internal static class AttackSpread
    {
        /// <summary>
        /// Shared by every caller of Configured. Entries are never removed, and a null value marks
        /// a type whose instantiation threw.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, EntityState> ConfiguredStates
            = new System.Collections.Generic.Dictionary<System.Type, EntityState>();

        internal static SpreadSample Bullet(GenericBulletBaseState state, float bloomDegrees, string context)
        {
            // The larger axis scale makes the result bound the cone on both axes. For example,
            // maxSpread 1, bloom 2, yaw scale 1.5 and pitch scale 1 give (1 + 2) * 1.5 = 4.5
            // degrees.
            float scale = Mathf.Max(state.spreadYawScale, state.spreadPitchScale);
            return new SpreadSample((state.maxSpread + bloomDegrees) * scale, SpreadKind.Bloom, context);
        }

        internal static SpreadSample Projectile(GenericProjectileBaseState state, string context)
        {
            return new SpreadSample(state.maxSpread, SpreadKind.Fixed, context);
        }

        internal static bool TryFromState(EntityState state, float bloomDegrees, out SpreadSample sample)
        {
            switch (state)
            {
                case GenericBulletBaseState bullet:
                    // The context is the concrete runtime type name, not the matched base type, so
                    // subclasses report their own name.
                    sample = Bullet(bullet, bloomDegrees, state.GetType().Name);
                    return true;

                case GenericProjectileBaseState projectile:
                    sample = Projectile(projectile, state.GetType().Name);
                    return true;

                default:
                    sample = default;
                    return false;
            }
        }

        /// <summary>Reads the serialized configuration of the given state type.</summary>
        internal static bool TryFromConfiguredState(System.Type stateType, float bloomDegrees, out SpreadSample sample)
        {
            EntityState state = Configured<EntityState>(stateType);
            // Null here means the type's instantiation threw, now or on an earlier call, so no
            // sample can be built.
            if (state == null)
            {
                sample = default;
                return false;
            }

            return TryFromState(state, bloomDegrees, out sample);
        }

        /// <summary>Instantiates a state type once and caches it; sources read its serialized configuration.</summary>
        internal static T Configured<T>(System.Type stateType) where T : EntityState
        {
            // A miss instantiates the type once. Later calls, including for types that failed, are
            // served from the cache.
            if (!ConfiguredStates.TryGetValue(stateType, out EntityState instance))
            {
                try
                {
                    instance = RoR2.EntityStateCatalog.InstantiateState(stateType);
                }
                catch (System.Exception exception)
                {
                    Plugin.Log.LogWarning($"Could not read configuration of {stateType.FullName}: {exception.Message}");
                    instance = null;
                }

                // Storing null on failure keeps a throwing type from being instantiated and logged
                // again on every call.
                ConfiguredStates[stateType] = instance;
            }

            // A cached instance that is not a T comes back as null rather than throwing.
            return instance as T;
        }

    }

    /// <summary>
    /// Finds and caches the EntityStateMachine with a given custom name (Weapon, Body, ...) of one character body.
    /// </summary>
    internal sealed class BodyStateMachine
    {
        private readonly string _name;
        private RoR2.CharacterBody _body;
        private RoR2.EntityStateMachine _machine;

        internal BodyStateMachine(string name)
        {
            _name = name;
        }

        internal EntityState StateOf(RoR2.CharacterBody body)
        {
            // The machine is looked up again only when the body reference changes. For the same
            // body, the cached result is reused even if that lookup found nothing.
            if (_body != body)
            {
                _body = body;
                _machine = RoR2.EntityStateMachine.FindByCustomName(body.gameObject, _name);
            }

            // Unity's implicit bool check treats a destroyed object as missing, so a destroyed or
            // never-found machine yields null.
            return _machine ? _machine.state : null;
        }
    }
}
