// MapMagic stand-in: the MapMagic component (settings, terrain grid, generator graph, events) and its TerrainGrid and GeneratorsAsset. The generation loop is not here yet.
using System.Collections.Generic;
using UnityEngine;

namespace MapMagic
{
	public partial class MapMagic : MonoBehaviour
	{
		public static MapMagic instance;

		public delegate void ChunkEvent(Terrain terrain, Chunk chunk);
		public static event ChunkEvent OnGenerateStarted;
		public static event ChunkEvent OnApplyCompleted;

		public int terrainSize = 1000;
		public int terrainHeight = 200;
		public int resolution = 512;
		public int seed = 12345;
		public bool generateInfinite = true;
		public int generateRange = 350;

		public TerrainGrid terrains = new TerrainGrid();
		public GeneratorsAsset gens;

		static MapMagic()
		{
			Engine.resetHooks += () => { instance = null; OnGenerateStarted = null; OnApplyCompleted = null; };
		}

		void OnEnable()
		{
			instance = this;
			if (gens == null) gens = ScriptableObject.CreateInstance<GeneratorsAsset>();
		}

		void OnDisable()
		{
			if (instance == this) instance = null;
		}
	}

	/// The chunks MapMagic keeps, one per terrain tile; nailed chunks stay.
	[System.Serializable]
	public class TerrainGrid
	{
		public List<Chunk> chunks = new List<Chunk>();

		public int Count => chunks.Count;

		/// Pins a chunk at coord, adding it if there is none.
		public void Nail(Coord coord)
		{
			Chunk chunk = chunks.Find(c => c.coord == coord);
			if (chunk == null)
			{
				chunk = new Chunk(coord, MapMagic.instance != null ? MapMagic.instance.resolution : 512);
				chunks.Add(chunk);
			}
			chunk.pinned = true;
		}
	}

	/// The generator graph.
	public class GeneratorsAsset : ScriptableObject
	{
		public List<Generator> list = new List<Generator>();

		/// The graph's first generator of type T, or null.
		public T GetGenerator<T>() where T : Generator
		{
			foreach (Generator gen in list)
				if (gen is T found) return found;
			return null;
		}
	}
}
