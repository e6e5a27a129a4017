using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>Turns state fields into indicator values. None of these know which survivor they are reading.</summary>
    internal static class IndicatorReaders
    {
        /// <summary>A skill with live ammo, counted as its remaining stock. Past that gate the slot may hold any skill.</summary>
        internal static CountReader SkillStock(SkillSlot slot, params Type[] activationStates)
        {
            // Built once per reader, so its per-SkillDef cache lasts for every later call on this
            // reader.
            SkillMatcher matches = new SkillMatcher(activationStates);
            return (CharacterBody body, out int current, out int maximum) =>
            {
                GenericSkill skill = Skill(body, slot);
                // With no activation states given, any non-null skill in the slot passes and its
                // stock is read.
                if (skill != null && matches.Accepts(skill.skillDef))
                {
                    current = skill.stock;
                    maximum = skill.maxStock;
                    return true;
                }

                // Every miss reports 0 of 0, so a closed indicator never shows the previous
                // skill's numbers.
                current = maximum = 0;
                return false;
            };
        }

        /// <summary>Passes a count through only while the machine is in a state of the given type.</summary>
        internal static CountReader WhileState(BodyStateMachine machine, Type stateType, CountReader inner) => (CharacterBody body, out int current, out int maximum) =>
        {
            EntityState state = machine.StateOf(body);
            // This also matches subclasses of stateType, not only the exact type.
            if (state != null && stateType.IsInstanceOfType(state))
            {
                return inner(body, out current, out maximum);
            }

            current = maximum = 0;
            return false;
        };

        /// <summary>
        /// The game's charge bar shape: how far the state has run over its own duration, the duration taken from the
        /// state and the attack speed at its start. Leaving the state closes the indicator.
        /// </summary>
        internal static ProgressReader Charge<TState>(BodyStateMachine machine, Func<TState, float, float> duration) where TState : EntityState
        {
            // One timer per reader, so it is shared by every body this reader is asked about.
            // Switching bodies restarts the charge.
            StateTimer timer = new StateTimer();
            return (CharacterBody body, out float progress, out bool ready) =>
            {
                if (machine.StateOf(body) is TState state)
                {
                    // The one baseline gate this state-reading path has: a changed state or body means a new charge, not
                    // carrying the previous one's clock.
                    if (timer.Observe(state, body))
                    {
                        // The floor keeps the division below finite. A duration of 0 becomes 0.01,
                        // so after 0.02 s progress reads 2.
                        timer.Duration = Mathf.Max(duration(state, timer.AttackSpeed), 0.01f);
                    }

                    // Progress is not clamped and keeps growing past 1 while the state lasts. For
                    // example, 1 s into a 2 s duration gives 0.5, and 3 s in gives 1.5.
                    progress = timer.Elapsed / timer.Duration;
                    ready = progress >= 1f;
                    return true;
                }

                // Clearing the observed state means re-entering, even the same state instance,
                // starts a fresh clock.
                timer.Reset();
                progress = 0f;
                ready = false;
                return false;
            };
        }

        /// <summary>A state whose own exit closes the indicator — a beam being held rather than wound up.</summary>
        internal static ProgressReader Holding(BodyStateMachine machine, Type stateType) => (CharacterBody body, out float progress, out bool ready) =>
        {
            EntityState state = machine.StateOf(body);
            ready = state != null && stateType.IsInstanceOfType(state);
            progress = ready ? 1f : 0f;
            return ready;
        };

        internal static GenericSkill Skill(CharacterBody body, SkillSlot slot)
        {
            SkillLocator locator = body.skillLocator;
            // Unity's bool conversion also treats a destroyed locator as missing.
            if (!locator)
            {
                return null;
            }

            GenericSkill skill = locator.GetSkill(slot);
            // Unity's overloaded != treats a destroyed component as null. This returns a real null
            // in that case, so callers' plain null checks agree.
            return skill != null ? skill : null;
        }

        /// <summary>
        /// Answers "is this one of these states?" by testing the skill's activation state type against the given
        /// types, remembering the answer per skill.
        /// </summary>
        internal sealed class SkillMatcher
        {
            private readonly Type[] _states;
            private readonly Dictionary<SkillDef, bool> _accepted = new Dictionary<SkillDef, bool>();

            internal SkillMatcher(Type[] states)
            {
                _states = states;
            }

            internal bool Accepts(SkillDef skill)
            {
                if (skill == null)
                {
                    return false;
                }

                if (_states.Length == 0)
                {
                    return true;
                }

                if (!_accepted.TryGetValue(skill, out bool accepted))
                {
                    // stateType may be null. Such a skill matches nothing, and that answer is
                    // cached too.
                    Type activation = skill.activationState.stateType;
                    accepted = false;
                    foreach (Type state in _states)
                    {
                        // IsAssignableFrom lets a subclass of any listed state count.
                        if (activation != null && state.IsAssignableFrom(activation))
                        {
                            accepted = true;
                            break;
                        }
                    }

                    // Misses are stored as well, so each SkillDef is tested once for the life of
                    // this matcher.
                    _accepted[skill] = accepted;
                }

                return accepted;
            }
        }

        /// <summary>
        /// Elapsed time on one state's own timeline, restarted when the state or its body differs from the one
        /// observed: this path has no separate edge signal to restart the clock from.
        /// </summary>
        internal sealed class StateTimer
        {
            private EntityState _state;
            private CharacterBody _body;
            private float _start;

            /// <summary>
            /// Time.time is scaled game time, so elapsed time stops while the game is paused.
            /// </summary>
            internal float Elapsed => Time.time - _start;
            internal float Duration = 1f;
            internal float AttackSpeed = 1f;

            internal bool Observe(EntityState state, CharacterBody body)
            {
                // States are compared by reference, so a new activation of the same state type
                // counts as a new charge.
                if (ReferenceEquals(state, _state) && body == _body)
                {
                    return false;
                }

                _state = state;
                _body = body;
                _start = Time.time;
                // Attack speed is taken once at the start and floored at 0.01, keeping it positive
                // for the duration function.
                AttackSpeed = Mathf.Max(body.attackSpeed, 0.01f);
                return true;
            }

            internal void Reset()
            {
                _state = null;
                _body = null;
            }
        }
    }
}
