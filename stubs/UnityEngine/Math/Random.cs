// Engine stand-in: Unity's Random, written from its documented behaviour (own xorshift128 generator, fixed start seed).
namespace UnityEngine
{
    /// <summary>
    /// A static xorshift128 generator whose four state words all come from one seed through
    /// InitState; every float, vector and rotation draws through NextUInt, so any draw advances the
    /// one shared sequence.
    /// </summary>
    public static class Random
    {
        private static uint s_X, s_Y, s_Z, s_W;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        public static int seed
        {
            get { return (int)s_X; }
            set { InitState(value); }
        }

        private static uint NextUInt()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y; s_Y = s_Z; s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        // Inclusive [0,1].
        private static float NextFloat() { return (NextUInt() & 0x007FFFFFu) * (1f / 8388607f); }

        public static float value { get { return NextFloat(); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint dif = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % dif));
            }
            if (minInclusive > maxExclusive)
            {
                uint dif = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % dif));
            }
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float phi = Range(0f, 2f * Mathf.PI);
                float r = (float)System.Math.Sqrt(System.Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)System.Math.Cos(phi), r * (float)System.Math.Sin(phi), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float radius = (float)System.Math.Pow(NextFloat(), 1.0 / 3.0);
                return dir * radius;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI);
                float radius = (float)System.Math.Sqrt(NextFloat());
                return new Vector2(radius * (float)System.Math.Cos(angle), radius * (float)System.Math.Sin(angle));
            }
        }

        // Uniformly distributed unit quaternion.
        public static Quaternion rotation
        {
            get
            {
                double u1 = NextFloat(), u2 = NextFloat() * 2.0 * System.Math.PI, u3 = NextFloat() * 2.0 * System.Math.PI;
                double a = System.Math.Sqrt(1.0 - u1), b = System.Math.Sqrt(u1);
                return new Quaternion((float)(a * System.Math.Sin(u2)), (float)(a * System.Math.Cos(u2)),
                                      (float)(b * System.Math.Sin(u3)), (float)(b * System.Math.Cos(u3)));
            }
        }
    }
}
