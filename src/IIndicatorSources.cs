/*
 * Picks the first registered source that can handle a character body and lets it write that body's
 * indicator channels into a frame.
 */
using RoR2;

namespace RoR2CustomCrosshair;

/// <summary>Fills the indicator channels of the bodies it handles.</summary>
internal interface IIndicatorSource
{
    bool CanHandle(CharacterBody body);

    void Sample(CharacterBody body, IndicatorFrame frame);
}

internal delegate bool ProgressReader(CharacterBody body, out float progress, out bool ready);

internal delegate bool CountReader(CharacterBody body, out int current, out int maximum);

internal sealed class IndicatorSourceResolver
{
    private readonly IIndicatorSource[] _sources;
    private CharacterBody _body;
    private IIndicatorSource _source;

    internal IndicatorSourceResolver(params IIndicatorSource[] sources)
        => _sources = sources;

    internal void Sample(CharacterBody body, IndicatorFrame frame)
    {
        frame.Clear();
        // The search runs only when the body changes, and the chosen source, or none, is cached
        // until then. Because the frame is cleared first, it stays empty when no source matches.
        if (body != _body)
        {
            _body = body;
            _source = null;
            foreach (IIndicatorSource candidate in _sources)
            {
                if (candidate.CanHandle(body))
                {
                    _source = candidate;
                    break;
                }
            }
        }
        _source?.Sample(body, frame);
    }
}
