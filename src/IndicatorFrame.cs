/*
 * Holds one player's indicator values as small value structs in two fixed channels each, one set
 * for progress and one for counts. A default struct has Active false, so Clear marks every channel
 * unused. The setters ignore channels out of range. CopyTo and ContentEquals let a caller keep a
 * previous frame and compare it against the current one.
 */
using System;
using UnityEngine;

namespace RoR2CustomCrosshair;

internal readonly struct ProgressIndicatorState : IEquatable<ProgressIndicatorState>
{
    internal readonly bool Active;
    internal readonly float Progress;
    internal readonly bool Ready;

    /// <summary>Progress is snapped to a power of two so small changes do not redraw it every frame.</summary>
    private const float Step = 0.001953125f; // 1/512

    internal ProgressIndicatorState(float progress, bool ready)
    {
        Active = true;
        Ready = ready;
        // Example: 0.3 becomes 0.3 * 512 = 153.6, which rounds to 154, so 154 / 512 = 0.30078125.
        // A ready state overrides progress with 1.
        Progress = ready ? 1f : Mathf.Round(Mathf.Clamp01(progress) / Step) * Step;
    }

    public bool Equals(ProgressIndicatorState other)
        => Active == other.Active && Ready == other.Ready && Progress == other.Progress;
}

internal readonly struct CountIndicatorState : IEquatable<CountIndicatorState>
{
    internal readonly bool Active;
    internal readonly int Current;
    internal readonly int Maximum;

    internal CountIndicatorState(int current, int maximum)
    {
        Active = true;
        Current = Math.Max(0, current);
        Maximum = Math.Max(0, maximum);
    }

    public bool Equals(CountIndicatorState other)
        => Active == other.Active && Current == other.Current && Maximum == other.Maximum;
}

/// <summary>The indicator data shown for one player, in two progress and two count channels.</summary>
internal sealed class IndicatorFrame
{
    internal const int Channels = 2;

    internal readonly ProgressIndicatorState[] Progress = new ProgressIndicatorState[Channels];
    internal readonly CountIndicatorState[] Counts = new CountIndicatorState[Channels];

    internal void Clear()
    {
        Array.Clear(Progress, 0, Channels);
        Array.Clear(Counts, 0, Channels);
    }

    internal void SetProgress(int channel, ProgressIndicatorState state)
    {
        // The unsigned cast turns a negative channel into a large value, so a single comparison
        // rejects both ends of the range.
        if ((uint)channel < Channels)
            Progress[channel] = state;
    }

    internal void SetCount(int channel, CountIndicatorState state)
    {
        if ((uint)channel < Channels)
            Counts[channel] = state;
    }

    internal bool AnyCount => Counts[0].Active || Counts[1].Active;
    internal bool AnyProgress => Progress[0].Active || Progress[1].Active;

    internal void CopyTo(IndicatorFrame other)
    {
        Array.Copy(Progress, other.Progress, Channels);
        Array.Copy(Counts, other.Counts, Channels);
    }

    /// <summary>
    /// Compares element by element through each struct's Equals, so snapped progress values decide
    /// equality.
    /// </summary>
    internal bool ContentEquals(IndicatorFrame other)
    {
        for (int i = 0; i < Channels; i++)
        {
            if (!Progress[i].Equals(other.Progress[i]) || !Counts[i].Equals(other.Counts[i]))
                return false;
        }
        return true;
    }
}
