/*
 * Describes one survivor's attack spread as data. Each AttackRule pairs an entity-state type with
 * an envelope that builds a SpreadSample from the live state and body. TableSpreadSource resolves
 * its body name to a BodyIndex on first use in CanHandle. TrySample then asks each named state
 * machine for its current state and returns the envelope of the first rule whose type matches it.
 * Machine order outranks rule order, because every rule is tried against one machine before the
 * next machine is read.
 */
using System;
using System.Linq;
using EntityStates;
using RoR2;

namespace RoR2CustomCrosshair
{
    /// <summary>The spread of one attack state, given the state and its body.</summary>
    internal delegate SpreadSample AttackEnvelope(EntityState state, CharacterBody body);

    /// <summary>A state type and its envelope.</summary>
    internal sealed class AttackRule
    {
        /// <summary>
        /// Matched with IsInstanceOfType, so a base type also covers every state derived from it.
        /// </summary>
        internal readonly Type StateType;
        internal readonly AttackEnvelope Envelope;

        internal AttackRule(Type stateType, AttackEnvelope envelope)
        {
            StateType = stateType;
            Envelope = envelope;
        }

        /// <summary>An attack with no spread.</summary>
        internal static AttackRule None(Type stateType, string label)
        {
            return new AttackRule(stateType, (state, body) => SpreadSample.None(label));
        }

        /// <summary>An attack spread by the body's bloom.</summary>
        internal static AttackRule Bloom(Type stateType, string label)
        {
            // The bloom angle is read from the body each time the envelope runs, not when the rule
            // is built.
            return new AttackRule(stateType, (state, body) => new SpreadSample(body.spreadBloomAngle, SpreadKind.Bloom, label));
        }

        /// <summary>An attack with a fixed cone of the given degrees.</summary>
        internal static AttackRule Fixed(Type stateType, string label, Func<float> degrees)
        {
            // degrees is called on every sample, so a value it reads from settings shows at once
            // without rebuilding the rule.
            return new AttackRule(stateType, (state, body) => new SpreadSample(degrees(), SpreadKind.Fixed, label));
        }
    }

    /// <summary>
    /// One survivor as data: the state machines to look at, in order, and the attack rules matched against
    /// their states, in order.
    /// </summary>
    internal sealed class TableSpreadSource : ISpreadSource
    {
        private readonly string _survivor;
        private readonly string _bodyName;
        private readonly BodyStateMachine[] _machines;
        private readonly AttackRule[] _rules;
        private readonly string _machineNames;

        /// <summary>
        /// Stays None until BodyCatalog knows the body name; once found it is cached and reused.
        /// </summary>
        private RoR2.BodyIndex _bodyIndex = RoR2.BodyIndex.None;
        /// <summary>
        /// The body last logged, compared by reference, so a different body instance logs again.
        /// </summary>
        private CharacterBody _loggedBody;

        public bool LogSamples => true;

        internal TableSpreadSource(string survivor, string bodyName, string[] machineNames, AttackRule[] rules)
        {
            _survivor = survivor;
            _bodyName = bodyName;
            _machines = machineNames.Select(name => new BodyStateMachine(name)).ToArray();
            _machineNames = string.Join(", ", machineNames);
            _rules = rules;
        }

        public bool CanHandle(CharacterBody body)
        {
            if (_bodyIndex == RoR2.BodyIndex.None)
            {
                // A failed lookup leaves the index at None, so the next call looks it up again
                // instead of caching the miss.
                _bodyIndex = BodyCatalog.FindBodyIndex(_bodyName);
                if (_bodyIndex == RoR2.BodyIndex.None)
                {
                    return false;
                }
            }

            return body.bodyIndex == _bodyIndex;
        }

        public bool TrySample(CharacterBody body, out SpreadSample sample)
        {
            LogBodyOnce(body);
            // A match on an earlier machine wins even when a later machine's state would match an
            // earlier rule.
            foreach (BodyStateMachine machine in _machines)
            {
                EntityState state = machine.StateOf(body);
                // A null state gives no match, and the next machine is tried.
                if (state == null)
                {
                    continue;
                }

                foreach (AttackRule rule in _rules)
                {
                    if (rule.StateType.IsInstanceOfType(state))
                    {
                        sample = rule.Envelope(state, body);
                        return true;
                    }
                }
            }

            // No machine held a state that any rule matches, so the caller gets false and a
            // default sample.
            sample = default;
            return false;
        }

        private void LogBodyOnce(CharacterBody body)
        {
            if (_loggedBody == body)
            {
                return;
            }

            _loggedBody = body;
            Plugin.Log.LogDebug(
                $"[Spread] {_survivor} source active: {_rules.Length} attack rule(s) over state machines {_machineNames}.");
        }
    }
}
