// MapMagic stand-in: the MapMagic component (settings, terrain grid, generator graph, events), its TerrainGrid and
// GeneratorsAsset, and the generation loop: from Update, one chunk a frame, a Terrain per chunk, the graph run on the
// main thread in link order, the HeightOutput result applied through TerrainData.SetHeights.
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

		void Update()
		{
			if (generateInfinite) DeployAroundCamera();
			// One chunk a frame: first the ones never generated, then the ones asked to start again.
			Chunk next = terrains.chunks.Find(c => c.terrain == null) ?? terrains.chunks.Find(c => c.start);
			if (next != null) Generate(next);
		}

		/// Adds a chunk for every coord whose rect lies within generateRange of the camera.
		void DeployAroundCamera()
		{
			Camera cam = Camera.main;
			if (cam == null || terrainSize <= 0) return;
			Vector3 p = cam.transform.position - transform.position;
			int x0 = Mathf.FloorToInt((p.x - generateRange) / terrainSize), x1 = Mathf.FloorToInt((p.x + generateRange) / terrainSize);
			int z0 = Mathf.FloorToInt((p.z - generateRange) / terrainSize), z1 = Mathf.FloorToInt((p.z + generateRange) / terrainSize);
			for (int x = x0; x <= x1; x++)
				for (int z = z0; z <= z1; z++)
				{
					float dx = Mathf.Max(0, Mathf.Max(x * terrainSize - p.x, p.x - (x + 1) * terrainSize));
					float dz = Mathf.Max(0, Mathf.Max(z * terrainSize - p.z, p.z - (z + 1) * terrainSize));
					if (dx * dx + dz * dz < (float)generateRange * generateRange) terrains.Add(new Coord(x, z));
				}
		}

		/// Generates the chunk's graph and applies its heights to its Terrain (made on first use).
		void Generate(Chunk chunk)
		{
			chunk.start = false;
			chunk.stop = false;
			if (chunk.rect.size.x != resolution) chunk.rect = new CoordRect(chunk.coord * resolution, new Coord(resolution, resolution));
			if (chunk.terrain == null) chunk.terrain = MakeTerrain(chunk.coord);
			chunk.locked = true;
			chunk.complete = false;
			OnGenerateStarted?.Invoke(chunk.terrain, chunk);

			chunk.results.Clear();
			chunk.apply.Clear();
			foreach (Generator gen in gens.InLinkOrder())
			{
				if (chunk.stop) break;
				gen.Generate(chunk);
			}

			if (!chunk.stop && chunk.apply.TryGetValue(typeof(HeightOutput), out object obj) && obj is float[,] heights)
				chunk.terrain.terrainData.SetHeights(0, 0, heights);
			chunk.locked = false;
			chunk.complete = !chunk.stop;
			if (chunk.complete) OnApplyCompleted?.Invoke(chunk.terrain, chunk);
		}

		Terrain MakeTerrain(Coord coord)
		{
			var data = new TerrainData();
			data.heightmapResolution = resolution + 1;
			data.size = new Vector3(terrainSize, terrainHeight, terrainSize);
			GameObject go = Terrain.CreateTerrainGameObject(data);
			go.name = "Terrain " + coord.x + "," + coord.z;
			go.transform.SetParent(transform, false);
			go.transform.localPosition = new Vector3(coord.x * terrainSize, 0, coord.z * terrainSize);
			return go.GetComponent<Terrain>();
		}
	}

	/// The chunks MapMagic keeps, one per terrain tile; nailed chunks stay.
	[System.Serializable]
	public class TerrainGrid
	{
		public List<Chunk> chunks = new List<Chunk>();

		public int Count => chunks.Count;

		/// Pins a chunk at coord, adding it if there is none.
		public void Nail(Coord coord) => Add(coord).pinned = true;

		internal Chunk Add(Coord coord)
		{
			Chunk chunk = chunks.Find(c => c.coord == coord);
			if (chunk == null)
			{
				chunk = new Chunk(coord, MapMagic.instance != null ? MapMagic.instance.resolution : 512);
				chunks.Add(chunk);
			}
			return chunk;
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

		/// The generators ordered so that each comes after those its inputs are linked to.
		public List<Generator> InLinkOrder()
		{
			var owner = new Dictionary<Generator.Output, Generator>();
			foreach (Generator gen in list)
				foreach (Generator.Output o in gen.Outputs()) owner[o] = gen;
			var done = new List<Generator>();
			var pending = new List<Generator>(list);
			while (pending.Count > 0)
			{
				Generator ready = pending.Find(gen =>
				{
					foreach (Generator.Input i in gen.Inputs())
						if (i.link != null && owner.TryGetValue(i.link, out Generator from) && from != gen && !done.Contains(from)) return false;
					return true;
				}) ?? pending[0]; // a cycle: take the next in list order
				pending.Remove(ready);
				done.Add(ready);
			}
			return done;
		}
	}
}
