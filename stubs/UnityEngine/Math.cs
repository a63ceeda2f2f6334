/*
 * Stand-in for the Unity engine: vectors, quaternions (Unity's Z, X, Y Euler order), colours,
 * Mathf and a seeded Random.
 */
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 up => new Vector2(0, 1);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override string ToString() => $"({x:0.##}, {y:0.##})";
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) { }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && this == v;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static float Angle(Vector3 from, Vector3 to)
    {
        float d = from.magnitude * to.magnitude;
        return d < 1e-15f ? 0 : (float)(Math.Acos(Mathf.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / d, -1, 1)) * Mathf.Rad2Deg);
    }

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 d = target - current;
        float m = d.magnitude;
        return m <= maxDistanceDelta || m == 0 ? target : current + d / m * maxDistanceDelta;
    }

    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
        return new Vector3(r.x, r.y, r.z);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    static Quaternion Axis(float deg, int axis)
    {
        float h = deg * Mathf.Deg2Rad / 2, s = (float)Math.Sin(h);
        return new Quaternion(axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0, (float)Math.Cos(h));
    }

    public static Quaternion Euler(Vector3 e) => Axis(e.y, 1) * Axis(e.x, 0) * Axis(e.z, 2);

    public Vector3 eulerAngles
    {
        get
        {
            double sx = 2.0 * (w * x - y * z);
            if (Math.Abs(sx) > 0.9999)
                return new Vector3(Norm(Math.Sign(sx) * 90), Norm(2 * Math.Atan2(y, w) * Mathf.Rad2Deg), 0);
            return new Vector3(Norm(Math.Asin(sx) * Mathf.Rad2Deg),
                Norm(Math.Atan2(2.0 * (w * y + x * z), 1 - 2.0 * (x * x + y * y)) * Mathf.Rad2Deg),
                Norm(Math.Atan2(2.0 * (w * z + x * y), 1 - 2.0 * (x * x + z * z)) * Mathf.Rad2Deg));
        }
    }

    static float Norm(double a) => (float)(((a % 360) + 360) % 360);

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        float s = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
        Quaternion r = new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t);
        float m = (float)Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
        return new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
    }

    public override string ToString() => eulerAngles.ToString();
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color grey => new Color(0.5f, 0.5f, 0.5f);
    public static Color green => new Color(0, 1, 0);
    /// <summary>
    /// Channels are compared exactly here, while Unity compares colours as four-component vectors
    /// and counts two colours equal when they differ by only a tiny amount.
    /// </summary>
    public static bool operator ==(Color p, Color q) => p.r == q.r && p.g == q.g && p.b == q.b && p.a == q.a;
    public static bool operator !=(Color p, Color q) => !(p == q);
    public override bool Equals(object o) => o is Color c && this == c;
    public override string ToString() => $"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
}

public static class Mathf
{
    public const float Rad2Deg = 57.29578f;
    public const float Deg2Rad = 0.017453292f;
    public static float Abs(float f) => Math.Abs(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Round(float f) => (float)Math.Round(f);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Clamp(float v, float min, float max) => Math.Min(Math.Max(v, min), max);
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

// Seeded, so that a run repeats; Host.Reset seeds it again.
public static class Random
{
    internal static System.Random rng = new System.Random(1);
    public static int Range(int min, int max) => rng.Next(min, max);
    /// <summary>
    /// NextDouble is always below 1, so this stub never returns max itself, while Unity's float
    /// Range can return max.
    /// </summary>
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);

    public static Vector2 insideUnitCircle
    {
        get
        {
            double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble());
            return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
        }
    }
}
