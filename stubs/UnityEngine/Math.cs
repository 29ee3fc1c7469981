// Stand-in for Unity's math types (Mathf, Random, AnimationCurve, Keyframe); written for this project, not Unity's code.
// The other math types live in MathVectors.cs (Vector2, Vector3, Quaternion) and MathShapes.cs (Color, Rect, Bounds).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        // 1 for zero and positive values, -1 for negative ones (as Unity).
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        // Rounds to nearest; halves go to the even number.
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static float Clamp01(float value) => value < 0f ? 0f : (value > 1f ? 1f : value);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        // Gradient noise over the plane, in 0..1: one pseudo-random unit gradient per lattice point,
        // blended with a quintic fade between the four corners of the cell.
        public static float PerlinNoise(float x, float y)
        {
            int x0 = (int)MathF.Floor(x);
            int y0 = (int)MathF.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            float u = fx * fx * fx * (fx * (fx * 6f - 15f) + 10f);
            float v = fy * fy * fy * (fy * (fy * 6f - 15f) + 10f);
            float a = Lerp(NoiseCorner(x0, y0, fx, fy), NoiseCorner(x0 + 1, y0, fx - 1f, fy), u);
            float b = Lerp(NoiseCorner(x0, y0 + 1, fx, fy - 1f), NoiseCorner(x0 + 1, y0 + 1, fx - 1f, fy - 1f), u);
            return Clamp01(Lerp(a, b, v) * 0.7071f + 0.5f);
        }

        private static float NoiseCorner(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)(ix * 374761393 + iy * 668265263);
            h = (h ^ (h >> 13)) * 1274126177u;
            float angle = (h ^ (h >> 16)) / (float)uint.MaxValue * 2f * MathF.PI;
            return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
        }
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }
    }

    // Random numbers (own generator, not Unity's sequence).
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static readonly System.Random s_Generator = new System.Random();

        private static double Next01()
        {
            lock (s_Lock)
            {
                return s_Generator.NextDouble();
            }
        }

        // 0..1, both ends included.
        public static float value => (float)Next01();

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // min..max-1; min when both are equal; max+1..min when max is below min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            long span = (long)maxExclusive - minInclusive;
            long offset;
            lock (s_Lock)
            {
                offset = s_Generator.NextInt64(Math.Abs(span));
            }
            return (int)(span > 0 ? minInclusive + offset : minInclusive - offset);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        private float m_InTangent;
        private float m_OutTangent;
        // Whether a tangent was given (setter or JSON); a side without one follows the straight line.
        private bool m_HasInTangent;
        private bool m_HasOutTangent;

        public float inTangent
        {
            get => m_InTangent;
            set
            {
                m_InTangent = value;
                m_HasInTangent = true;
            }
        }

        public float outTangent
        {
            get => m_OutTangent;
            set
            {
                m_OutTangent = value;
                m_HasOutTangent = true;
            }
        }

        internal bool hasInTangent => m_HasInTangent;
        internal bool hasOutTangent => m_HasOutTangent;

        // Newtonsoft: write tangents only when they were given, so a round trip keeps linear keys linear.
        public bool ShouldSerializeinTangent() => m_HasInTangent;
        public bool ShouldSerializeoutTangent() => m_HasOutTangent;
    }

    // Curve through keys sorted by time: Hermite segments using the keys' tangents (a side with no tangent
    // given uses the segment's straight slope, so plain keys interpolate linearly); clamped outside the keys.
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys = new Keyframe[0];

        // A copy of the keys; setting stores a copy sorted by time.
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                // A stable sort: keys at the same time keep their given order.
                m_Keys = value == null ? new Keyframe[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time)
            {
                return k[0].value;
            }
            if (time >= k[k.Length - 1].time)
            {
                return k[k.Length - 1].value;
            }
            int i = 0;
            while (time >= k[i + 1].time)
            {
                i++;
            }
            Keyframe a = k[i];
            Keyframe b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return b.value;
            }
            float slope = (b.value - a.value) / dt;
            float m0 = a.hasOutTangent ? a.outTangent : slope;
            float m1 = b.hasInTangent ? b.inTangent : slope;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * m0 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * m1;
        }
    }
}
