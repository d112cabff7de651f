// MapMagic stand-in: Chunk (one terrain tile's generation state), Biome and the apply dictionary's CheckAdd.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapMagic
{
	public class Chunk
	{
		public Coord coord;
		public CoordRect rect;
		public Terrain terrain;
		public bool pinned;

		public bool start;     // set to regenerate and apply again
		public bool stop;      // generators return early when set
		public bool locked;    // true while the graph runs
		public bool complete;  // generated and applied

		/// What the output nodes hand over to be applied to the terrain, keyed by output type.
		public Dictionary<Type, object> apply = new Dictionary<Type, object>();
		internal readonly Dictionary<Generator.Output, object> results = new Dictionary<Generator.Output, object>();

		public Chunk(Coord coord, int resolution)
		{
			this.coord = coord;
			rect = new CoordRect(coord * resolution, new Coord(resolution, resolution));
		}

		/// A new zero-filled matrix over this chunk's rect.
		public Matrix defaultMatrix => new Matrix(rect);

		public override string ToString() => "Chunk (" + coord.x + "," + coord.z + ")";
	}

	public class Biome { }

	public static class DictionaryExtensions
	{
		/// Adds the key, or sets it when present and replace is true.
		public static void CheckAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value, bool replace)
		{
			if (!dict.ContainsKey(key) || replace) dict[key] = value;
		}
	}
}
