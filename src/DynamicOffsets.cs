/*
 * Immutable triple of offsets for the inner bars, outer bars and circle, compared field by field
 * with exact float equality.
 */
using System;

namespace RoR2CustomCrosshair;

/// <summary>Offsets for the inner bars, outer bars and circle layers.</summary>
internal readonly struct DynamicOffsets : IEquatable<DynamicOffsets>
{
    internal readonly float InnerBars;
    internal readonly float OuterBars;
    internal readonly float Circle;

    internal DynamicOffsets(float innerBars, float outerBars, float circle)
    {
        InnerBars = innerBars;
        OuterBars = outerBars;
        Circle = circle;
    }

    public bool Equals(DynamicOffsets other)
        => InnerBars == other.InnerBars && OuterBars == other.OuterBars && Circle == other.Circle;
}
