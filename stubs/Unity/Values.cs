// Stand-in for the Unity engine (UnityEngine): the value types and math the mod calls.
using System;
using System.Globalization;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public const float Deg2Rad = PI / 180f;

    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float Abs(float value) => Math.Abs(value);
    public static float Floor(float value) => (float)Math.Floor(value);
    public static float Ceil(float value) => (float)Math.Ceiling(value);
    public static int FloorToInt(float value) => (int)Math.Floor(value);
    public static int CeilToInt(float value) => (int)Math.Ceiling(value);
    public static float Round(float value) => (float)Math.Round(value, MidpointRounding.ToEven);
    public static float Sin(float radians) => (float)Math.Sin(radians);
    public static float Cos(float radians) => (float)Math.Cos(radians);
    public static float Tan(float radians) => (float)Math.Tan(radians);
    public static float Sqrt(float value) => (float)Math.Sqrt(value);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static bool Approximately(float a, float b)
        => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
}

public struct Vector2 : IEquatable<Vector2>
{
    public float x;
    public float y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 one => new Vector2(1f, 1f);
    public float sqrMagnitude => x * x + y * y;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    /// <summary>
    /// Components are compared exactly in this stub, unlike Unity, where == also holds for vectors
    /// whose difference has a squared length below 1e-10.
    /// </summary>
    public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public bool Equals(Vector2 other) => this == other;
    public override bool Equals(object obj) => obj is Vector2 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x, y);
}

public struct Vector3 : IEquatable<Vector3>
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// Components are compared exactly in this stub, unlike Unity, whose == also accepts vectors
    /// that differ by a squared length below 1e-10.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 other) => this == other;
    public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
}

public struct Vector4
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color white => new Color(1f, 1f, 1f, 1f);
    public static Color clear => new Color(0f, 0f, 0f, 0f);

    public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    private static byte ToByte(float value) => (byte)Math.Round(Mathf.Clamp01(value) * 255f);
}

public struct Color32
{
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Keyframe
{
    public float time;
    public float value;

    public Keyframe(float time, float value) { this.time = time; this.value = value; }
}

/// <summary>Keys evaluated linearly between them, clamped at both ends.</summary>
public sealed class AnimationCurve
{
    /// <summary>
    /// This is a plain array field, so editing its entries changes the curve, while Unity's keys
    /// property returns a copy.
    /// </summary>
    public Keyframe[] keys;

    public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

    public int length => keys.Length;

    /// <summary>
    /// Unity interpolates between keys with Hermite curves that use each key's tangents, and this
    /// stub draws straight lines, so values between keys can differ.
    /// </summary>
    public float Evaluate(float time)
    {
        if (keys.Length == 0)
            return 0f;
        if (time <= keys[0].time)
            return keys[0].value;
        for (int i = 1; i < keys.Length; i++)
        {
            if (time <= keys[i].time)
            {
                Keyframe from = keys[i - 1];
                Keyframe to = keys[i];
                return Mathf.Lerp(from.value, to.value, (time - from.time) / (to.time - from.time));
            }
        }
        return keys[keys.Length - 1].value;
    }
}
