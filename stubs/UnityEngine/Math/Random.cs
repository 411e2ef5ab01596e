// Stand-in for the Unity engine (UnityEngine): math types, written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's global random generator (xorshift128). InitState(seed) makes every later call repeat the same
    /// sequence. Range(int, int) excludes max; Range(float, float) and value include both ends.
    /// Without InitState the generator starts from a time-based seed, as in Unity.
    /// </summary>
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        private static uint NextUInt()
        {
            lock (s_Lock)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        /// <summary>Random float in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x007FFFFFu) * (1f / 8388607f);

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        /// <summary>Random int in [minInclusive, maxExclusive); if max &lt; min, in (max, min]; min if equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)((long)minInclusive + NextUInt() % span);
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)((long)minInclusive - NextUInt() % span);
            }
            return minInclusive;
        }

        /// <summary>Uniform random point inside (or on) the unit circle.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float theta = Range(0f, Mathf.PI * 2f);
                float radius = (float)Math.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(theta), radius * (float)Math.Sin(theta));
            }
        }

        /// <summary>Uniform random point on the surface of the unit sphere.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        /// <summary>Uniform random point inside (or on) the unit sphere.</summary>
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        /// <summary>Uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value, u3 = value;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                double t2 = 2 * Math.PI * u2, t3 = 2 * Math.PI * u3;
                return new Quaternion(a * (float)Math.Sin(t2), a * (float)Math.Cos(t2), b * (float)Math.Sin(t3), b * (float)Math.Cos(t3));
            }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

        /// <summary>Random colour with hue, saturation, value and alpha each picked in its range.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax,
            float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
