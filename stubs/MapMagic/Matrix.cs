// MapMagic stand-in: Coord, CoordRect and Matrix, real data; a Matrix is indexed in absolute (world grid) coordinates.
using System;

namespace MapMagic
{
	[Serializable]
	public struct Coord : IEquatable<Coord>
	{
		public int x;
		public int z;

		public Coord(int x, int z) { this.x = x; this.z = z; }

		public static Coord operator +(Coord a, Coord b) => new Coord(a.x + b.x, a.z + b.z);
		public static Coord operator *(Coord c, int s) => new Coord(c.x * s, c.z * s);
		public static bool operator ==(Coord a, Coord b) => a.x == b.x && a.z == b.z;
		public static bool operator !=(Coord a, Coord b) => !(a == b);
		public bool Equals(Coord other) => this == other;
		public override bool Equals(object obj) => obj is Coord c && this == c;
		public override int GetHashCode() => x * 73856093 ^ z * 19349663;
		public override string ToString() => "x:" + x + " z:" + z;
	}

	/// A rectangle of cells: offset is the first cell, Max = offset+size is exclusive.
	[Serializable]
	public struct CoordRect
	{
		public Coord offset;
		public Coord size;

		public CoordRect(Coord offset, Coord size) { this.offset = offset; this.size = size; }
		public CoordRect(int offsetX, int offsetZ, int sizeX, int sizeZ) : this(new Coord(offsetX, offsetZ), new Coord(sizeX, sizeZ)) { }

		public Coord Min => offset;
		public Coord Max => offset + size;
		public override string ToString() => "offset:(" + offset + ") size:(" + size + ")";
	}

	/// A float map over a CoordRect, rows along z; zero-filled when made.
	public class Matrix : MapMagic.Matrix
	{
		public Matrix(CoordRect rect) : base(rect) { }

		public Matrix Copy()
		{
			var copy = new Matrix(rect);
			Array.Copy(array, copy.array, count);
			return copy;
		}
	}

	public partial class MapMagic
	{
		/// The matrix data. Code inside namespace MapMagic that writes `MapMagic.Matrix` names this
		/// type (there `MapMagic` is this class); every matrix is a MapMagic.Matrix, which derives from it.
		public abstract class Matrix
		{
			public CoordRect rect;
			public int count;
			public float[] array;

			protected Matrix(CoordRect rect)
			{
				this.rect = rect;
				count = rect.size.x * rect.size.z;
				array = new float[count];
			}

			/// Cell at absolute coordinates: a flat row-major array, so a cell outside the array throws.
			public float this[int x, int z]
			{
				get => array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x];
				set => array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x] = value;
			}

			public void Clamp01() { for (int i = 0; i < count; i++) array[i] = array[i] < 0 ? 0 : (array[i] > 1 ? 1 : array[i]); }
		}
	}
}
