namespace RoR2CustomCrosshair
{
    /// <summary>
    /// An evaluated spread envelope: degrees of cone radius around the forward aim vector
    /// (negative degrees clamp to 0, giving <see cref="SpreadKind.Zero"/> through the constructor), and
    /// what the number is, which the renderer logs.
    /// </summary>
    internal readonly struct SpreadSample
    {
        internal readonly float Degrees;
        internal readonly SpreadKind Kind;
        internal readonly string Context;

        internal SpreadSample(float degrees, SpreadKind kind, string context)
        {
            Degrees = degrees < 0f ? 0f : degrees;
            // Kind is decided on the clamped value. Any zero or negative input becomes Zero,
            // whatever kind was passed.
            Kind = Degrees <= 0f ? SpreadKind.Zero : kind;
            Context = context;
        }

        internal static SpreadSample None(string context)
        {
            return new SpreadSample(0f, SpreadKind.Zero, context);
        }
    }

    /// <summary>
    /// Orders spread sources around a body. The first applicable source wins outright: its samples
    /// are used and no other source is consulted, and the choice is kept until the body changes.
    /// </summary>
    internal sealed class SpreadSourceResolver
    {
        private readonly ISpreadSource[] _sources;
        private RoR2.CharacterBody _body;
        private ISpreadSource _source;

        internal SpreadSourceResolver(params ISpreadSource[] sources)
        {
            _sources = sources;
        }

        internal bool TrySample(RoR2.CharacterBody body, out SpreadSample sample, out ISpreadSource source)
        {
            // The source is chosen again only when the body reference changes. CanHandle is not
            // rechecked for the same body. A null first body equals the initial null, so no source
            // is chosen.
            if (body != _body)
            {
                _body = body;
                _source = null;
                foreach (ISpreadSource candidate in _sources)
                {
                    if (candidate.CanHandle(body))
                    {
                        _source = candidate;
                        break;
                    }
                }
            }

            source = _source;
            sample = default;
            // A chosen source that fails to sample still comes back through source, with sample
            // left default.
            return _source != null && _source.TrySample(body, out sample);
        }
    }

    /// <summary>What a sample's degrees are: nothing, a fixed cone, or the body's bloom.</summary>
    internal enum SpreadKind
    {
        Zero,
        Fixed,
        Bloom
    }

    /// <summary>Samples the spread of the bodies it handles.</summary>
    internal interface ISpreadSource
    {
        /// <summary>True when the renderer logs this source's samples.</summary>
        bool LogSamples { get; }

        bool CanHandle(RoR2.CharacterBody body);

        bool TrySample(RoR2.CharacterBody body, out SpreadSample sample);
    }
}
