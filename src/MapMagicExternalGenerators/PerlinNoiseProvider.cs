namespace MapMagicExternalGenerators {

	/// Improved Perlin gradient noise in 1, 2 and 3 dimensions over the seeded permutation table,
	/// sampled at coordinate times frequency. Values lie in about -1..1.
	public class PerlinNoiseProvider : GradientNoiseProvider {

		public PerlinNoiseProvider(int seed) : base(seed) {
		}

		public override float Generate(float x, float frequency) {
			x *= frequency;
			int xi = Floor(x);
			int X = xi & 255;
			x -= xi;

			float u = Fade(x);

			// A 1-D lattice slope gives at most 0.5, so the result is doubled.
			return Lerp(u, Grad(permutation[X], x), Grad(permutation[X + 1], x - 1)) * 2f;
		}

		public override float Generate(float x, float y, float frequency) {
			x *= frequency;
			y *= frequency;
			int xi = Floor(x);
			int yi = Floor(y);
			int X = xi & 255;
			int Y = yi & 255;
			x -= xi;
			y -= yi;

			float u = Fade(x);
			float v = Fade(y);

			int a = permutation[X] + Y;
			int b = permutation[X + 1] + Y;

			return Lerp(v,
				Lerp(u, Grad(permutation[a], x, y), Grad(permutation[b], x - 1, y)),
				Lerp(u, Grad(permutation[a + 1], x, y - 1), Grad(permutation[b + 1], x - 1, y - 1)));
		}

		public override float Generate(float x, float y, float z, float frequency) {
			x *= frequency;
			y *= frequency;
			z *= frequency;
			int xi = Floor(x);
			int yi = Floor(y);
			int zi = Floor(z);
			int X = xi & 255;
			int Y = yi & 255;
			int Z = zi & 255;
			x -= xi;
			y -= yi;
			z -= zi;

			float u = Fade(x);
			float v = Fade(y);
			float w = Fade(z);

			int a = permutation[X] + Y;
			int aa = permutation[a] + Z;
			int ab = permutation[a + 1] + Z;
			int b = permutation[X + 1] + Y;
			int ba = permutation[b] + Z;
			int bb = permutation[b + 1] + Z;

			return Lerp(w,
				Lerp(v,
					Lerp(u, Grad(permutation[aa], x, y, z), Grad(permutation[ba], x - 1, y, z)),
					Lerp(u, Grad(permutation[ab], x, y - 1, z), Grad(permutation[bb], x - 1, y - 1, z))),
				Lerp(v,
					Lerp(u, Grad(permutation[aa + 1], x, y, z - 1), Grad(permutation[ba + 1], x - 1, y, z - 1)),
					Lerp(u, Grad(permutation[ab + 1], x, y - 1, z - 1), Grad(permutation[bb + 1], x - 1, y - 1, z - 1))));
		}

		private static int Floor(float v) {
			int i = (int)v;
			return v < i ? i - 1 : i;
		}

		// 6t^5 - 15t^4 + 10t^3: zero first and second derivatives at the lattice points.
		private static float Fade(float t) {
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		private static float Lerp(float t, float a, float b) {
			return a + t * (b - a);
		}

		private static float Grad(int hash, float x) {
			return (hash & 1) == 0 ? x : -x;
		}

		// Eight directions: the four diagonals and the four axes (the simplex noise uses them too).
		internal static float Grad(int hash, float x, float y) {
			switch (hash & 7) {
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		// The twelve cube-edge directions (four of them repeated to fill sixteen).
		internal static float Grad(int hash, float x, float y, float z) {
			int h = hash & 15;
			float u = h < 8 ? x : y;
			float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
			return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
		}
	}
}
