using UnityEngine;

/// <summary>
/// A terrain tile's grid position (MapMagic chunk coord); equal when x and z are equal.
/// </summary>
public class TilePos
{
	public int x;
	public int z;

	// tiles of the planet cube, as MapManager nails them
	public static readonly TilePos CubeLeft = new TilePos(-1, 0);
	public static readonly TilePos CubeForward = new TilePos(0, 0);
	public static readonly TilePos CubeRight = new TilePos(1, 0);
	public static readonly TilePos CubeBack = new TilePos(2, 0);
	public static readonly TilePos CubeUp = new TilePos(0, 1);
	public static readonly TilePos CubeDown = new TilePos(0, -1);

	public TilePos() {}

	public TilePos(int x, int z)
	{
		this.x = x;
		this.z = z;
	}

	public TilePos clone()
	{
		return new TilePos(x, z);
	}

	public Vector3 v()
	{
		return new Vector3(x, 0, z);
	}

	public static bool operator ==(TilePos a, TilePos b)
	{
		if (ReferenceEquals(a, b)) return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
		return a.x == b.x && a.z == b.z;
	}

	public static bool operator !=(TilePos a, TilePos b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		TilePos other = obj as TilePos;
		return !ReferenceEquals(other, null) && other.x == x && other.z == z;
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ z * 19349663;
	}

	public override string ToString()
	{
		return x + "," + z;
	}
}
