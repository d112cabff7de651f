namespace MapMagicExternalGenerators {

	/// Simplex noise in 1, 2 and 3 dimensions over the seeded permutation table, sampled at
	/// coordinate times frequency. Values lie in about -1..1.
	public class SimplexNoiseProvider : GradientNoiseProvider {

		// Skew and unskew factors between the simplex grid and the square/cube grid.
		private const float F2 = 0.36602540378f;	// (sqrt(3) - 1) / 2
		private const float G2 = 0.21132486540f;	// (3 - sqrt(3)) / 6
		private const float F3 = 1f / 3f;
		private const float G3 = 1f / 6f;

		public SimplexNoiseProvider(int seed) : base(seed) {
		}

		public override float Generate(float x, float frequency) {
			x *= frequency;
			int i0 = Floor(x);
			float x0 = x - i0;
			float x1 = x0 - 1f;

			float t0 = 1f - x0 * x0;
			t0 *= t0;
			float n0 = t0 * t0 * Grad(permutation[i0 & 255], x0);

			float t1 = 1f - x1 * x1;
			t1 *= t1;
			float n1 = t1 * t1 * Grad(permutation[(i0 + 1) & 255], x1);

			// Scaled so the two contributions stay within -1..1.
			return 0.395f * (n0 + n1);
		}

		public override float Generate(float x, float y, float frequency) {
			x *= frequency;
			y *= frequency;

			// The cell of the skewed grid holding the point, and the point relative to its origin.
			float s = (x + y) * F2;
			int i = Floor(x + s);
			int j = Floor(y + s);
			float t = (i + j) * G2;
			float x0 = x - (i - t);
			float y0 = y - (j - t);

			// The cell splits into two triangles: lower (x0>y0) or upper.
			int i1 = x0 > y0 ? 1 : 0;
			int j1 = 1 - i1;

			float x1 = x0 - i1 + G2;
			float y1 = y0 - j1 + G2;
			float x2 = x0 - 1f + 2f * G2;
			float y2 = y0 - 1f + 2f * G2;

			int ii = i & 255;
			int jj = j & 255;

			float n0 = Corner(0.5f, permutation[ii + permutation[jj]], x0, y0);
			float n1 = Corner(0.5f, permutation[ii + i1 + permutation[jj + j1]], x1, y1);
			float n2 = Corner(0.5f, permutation[ii + 1 + permutation[jj + 1]], x2, y2);

			return 70f * (n0 + n1 + n2);
		}

		public override float Generate(float x, float y, float z, float frequency) {
			x *= frequency;
			y *= frequency;
			z *= frequency;

			float s = (x + y + z) * F3;
			int i = Floor(x + s);
			int j = Floor(y + s);
			int k = Floor(z + s);
			float t = (i + j + k) * G3;
			float x0 = x - (i - t);
			float y0 = y - (j - t);
			float z0 = z - (k - t);

			// Which of the six tetrahedra of the cube holds the point: order the offsets.
			int i1, j1, k1, i2, j2, k2;
			if (x0 >= y0) {
				if (y0 >= z0)		{ i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
				else if (x0 >= z0)	{ i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
				else				{ i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
			} else {
				if (y0 < z0)		{ i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
				else if (x0 < z0)	{ i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
				else				{ i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
			}

			float x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
			float x2 = x0 - i2 + 2f * G3, y2 = y0 - j2 + 2f * G3, z2 = z0 - k2 + 2f * G3;
			float x3 = x0 - 1f + 3f * G3, y3 = y0 - 1f + 3f * G3, z3 = z0 - 1f + 3f * G3;

			int ii = i & 255;
			int jj = j & 255;
			int kk = k & 255;

			float n0 = Corner(0.6f, permutation[ii + permutation[jj + permutation[kk]]], x0, y0, z0);
			float n1 = Corner(0.6f, permutation[ii + i1 + permutation[jj + j1 + permutation[kk + k1]]], x1, y1, z1);
			float n2 = Corner(0.6f, permutation[ii + i2 + permutation[jj + j2 + permutation[kk + k2]]], x2, y2, z2);
			float n3 = Corner(0.6f, permutation[ii + 1 + permutation[jj + 1 + permutation[kk + 1]]], x3, y3, z3);

			return 32f * (n0 + n1 + n2 + n3);
		}

		// A corner's contribution: (r^2 - d^2)^4 times the gradient's dot product, zero beyond radius.
		private static float Corner(float r2, int hash, float x, float y) {
			float t = r2 - x * x - y * y;
			if (t < 0) return 0;
			t *= t;
			return t * t * Grad(hash, x, y);
		}

		private static float Corner(float r2, int hash, float x, float y, float z) {
			float t = r2 - x * x - y * y - z * z;
			if (t < 0) return 0;
			t *= t;
			return t * t * Grad(hash, x, y, z);
		}

		private static int Floor(float v) {
			int i = (int)v;
			return v < i ? i - 1 : i;
		}

		// Slopes 1..8, either sign.
		private static float Grad(int hash, float x) {
			int h = hash & 15;
			float grad = 1f + (h & 7);
			return ((h & 8) != 0 ? -grad : grad) * x;
		}

		private static float Grad(int hash, float x, float y) => PerlinNoiseProvider.Grad(hash, x, y);

		private static float Grad(int hash, float x, float y, float z) => PerlinNoiseProvider.Grad(hash, x, y, z);
	}
}
