using MapMagic;

namespace MapMagicExternalGenerators {

	/// 3x3 convolution over a matrix, with the Sobel edge kernels.
	public static class ImageEdgeDetection {

		/// Gradient along x: kernel rows run along z, columns along x.
		public static readonly float[,] SobelFilterHorizontal = new float[,] {
			{ -1, 0, 1 },
			{ -2, 0, 2 },
			{ -1, 0, 1 }
		};

		/// Gradient along z.
		public static readonly float[,] SobelFilterVertical = new float[,] {
			{ -1, -2, -1 },
			{  0,  0,  0 },
			{  1,  2,  1 }
		};

		/// The kernel applied around cell (x,z), in the matrix's absolute coordinates.
		public static float convolution(Matrix matrix, int x, int z, float[,] kernel) {
			float sum = 0;
			for (int row = 0; row < 3; row++)
				for (int col = 0; col < 3; col++)
					sum += matrix[x + col - 1, z + row - 1] * kernel[row, col];
			return sum;
		}
	}
}
