using RoR2;

namespace RoR2CustomCrosshair;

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
