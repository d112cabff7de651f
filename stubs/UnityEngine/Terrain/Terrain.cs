// Engine stand-in: Unity's Terrain and TerrainData, heights and alphamaps as real data (heights in
// [y,x] order, 0..1 of size.y), SampleHeight and normals by bilinear interpolation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}

	public sealed class SplatPrototype
	{
		public Texture2D texture { get; set; }
	}

	public sealed class TerrainData : Object
	{
		int hres = 33;
		Vector3 scale = new Vector3(1, 600, 1);
		float[,] heights = new float[33, 33];
		int ares = 16;
		float[,,] alphas = new float[16, 16, 0];
		SplatPrototype[] splats = new SplatPrototype[0];

		/// Clamped to 33..4097 and made 2^n+1, as Unity does; the size keeps the spacing of the samples.
		public int heightmapResolution
		{
			get => hres;
			set
			{
				int v = Mathf.Clamp(value, 33, 4097), best = 33;
				for (int p = 32; p <= 4096; p *= 2) if (Mathf.Abs(p + 1 - v) < Mathf.Abs(best - v)) best = p + 1;
				if (best == hres) return;
				hres = best;
				heights = new float[hres, hres];
			}
		}

		public Vector3 size
		{
			get => new Vector3(scale.x * (hres - 1), scale.y, scale.z * (hres - 1));
			set => scale = new Vector3(value.x / (hres - 1), value.y, value.z / (hres - 1));
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			var r = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = heights[Mathf.Clamp(yBase + y, 0, hres - 1), Mathf.Clamp(xBase + x, 0, hres - 1)];
			return r;
		}

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			int h = values.GetLength(0), w = values.GetLength(1);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int yy = yBase + y, xx = xBase + x;
					// Samples that fall outside the grid are silently dropped here, while Unity
					// rejects a block that does not fit with an error.
					if (yy >= 0 && yy < hres && xx >= 0 && xx < hres) heights[yy, xx] = Mathf.Clamp01(values[y, x]);
				}
		}

		/// Bilinear height at normalized coordinates (0..1 across the terrain), in world units.
		public float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (hres - 1), fy = Mathf.Clamp01(y) * (hres - 1);
			int x0 = Mathf.Min((int)fx, hres - 2), y0 = Mathf.Min((int)fy, hres - 2);
			float tx = fx - x0, ty = fy - y0;
			float a = Mathf.Lerp(heights[y0, x0], heights[y0, x0 + 1], tx);
			float b = Mathf.Lerp(heights[y0 + 1, x0], heights[y0 + 1, x0 + 1], tx);
			return Mathf.Lerp(a, b, ty) * scale.y;
		}

		public Vector3 GetInterpolatedNormal(float x, float y)
		{
			float dx = 1f / (hres - 1), dy = 1f / (hres - 1);
			float hl = GetInterpolatedHeight(x - dx, y), hr = GetInterpolatedHeight(x + dx, y);
			float hd = GetInterpolatedHeight(x, y - dy), hu = GetInterpolatedHeight(x, y + dy);
			float sx = (Mathf.Min(1, x + dx) - Mathf.Max(0, x - dx)) * size.x, sz = (Mathf.Min(1, y + dy) - Mathf.Max(0, y - dy)) * size.z;
			return new Vector3(-(hr - hl) / Mathf.Max(sx, 1e-6f), 1f, -(hu - hd) / Mathf.Max(sz, 1e-6f)).normalized;
		}

		/// The slope in degrees at normalized coordinates.
		public float GetSteepness(float x, float y) => Vector3.Angle(GetInterpolatedNormal(x, y), Vector3.up);

		// ---- splats and alphamaps ----

		public SplatPrototype[] splatPrototypes
		{
			get => (SplatPrototype[])splats.Clone();
			set { splats = value ?? new SplatPrototype[0]; ResizeAlphas(ares, splats.Length); }
		}

		public int alphamapLayers => alphas.GetLength(2);
		public int alphamapResolution
		{
			get => ares;
			set { int r = 16; while (r < value && r < 2048) r *= 2; ResizeAlphas(r, alphamapLayers); }
		}
		public int alphamapWidth => ares;
		public int alphamapHeight => ares;

		void ResizeAlphas(int res, int layers)
		{
			var n = new float[res, res, layers];
			for (int y = 0; y < res; y++)
				for (int x = 0; x < res; x++)
					for (int l = 0; l < layers; l++)
						n[y, x, l] = y < alphas.GetLength(0) && x < alphas.GetLength(1) && l < alphas.GetLength(2) ? alphas[y, x, l] : (l == 0 && alphas.GetLength(2) == 0 ? 1f : 0f);
			ares = res;
			alphas = n;
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			int layers = alphamapLayers;
			var r = new float[height, width, layers];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < layers; l++)
						r[j, i, l] = alphas[Mathf.Clamp(y + j, 0, ares - 1), Mathf.Clamp(x + i, 0, ares - 1), l];
			return r;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int h = map.GetLength(0), w = map.GetLength(1), layers = Mathf.Min(map.GetLength(2), alphamapLayers);
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
				{
					int yy = y + j, xx = x + i;
					// Out-of-range texels are skipped without notice here, while Unity rejects a
					// block that does not fit the alphamap with an error.
					if (yy < 0 || yy >= ares || xx < 0 || xx >= ares) continue;
					for (int l = 0; l < layers; l++) alphas[yy, xx, l] = map[j, i, l];
				}
		}

		// ---- trees ----

		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
		public void RefreshPrototypes() { }
	}

	public sealed partial class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
		public float basemapDistance { get; set; } = 1000f;
		public float heightmapPixelError { get; set; } = 5f;
		public float treeDistance { get; set; } = 5000f;
		public float treeBillboardDistance { get; set; } = 50f;
		public float detailObjectDistance { get; set; } = 80f;
		public float detailObjectDensity { get; set; } = 1f;
		public bool drawTreesAndFoliage { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public Material materialTemplate { get; set; }
		/// <summary>
		/// None of the four neighbors is ever set here, so all of them stay null; Unity fills them
		/// through SetNeighbors or by connecting adjacent terrains automatically.
		/// </summary>
		public Terrain leftNeighbor { get; private set; }
		public Terrain rightNeighbor { get; private set; }
		public Terrain topNeighbor { get; private set; }
		public Terrain bottomNeighbor { get; private set; }

		public static Terrain[] activeTerrains => Object.FindObjectsOfType<Terrain>().Where(t => t.enabled).ToArray();
		public static Terrain activeTerrain => activeTerrains.FirstOrDefault();

		public Vector3 GetPosition() => transform.position;

		/// The height at the world position's x and z, relative to the terrain's position.
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null) return 0;
			Vector3 local = worldPosition - transform.position, size = terrainData.size;
			return terrainData.GetInterpolatedHeight(size.x > 0 ? local.x / size.x : 0, size.z > 0 ? local.z / size.z : 0);
		}

		public void Flush() { }

		/// A new object named "Terrain" with a Terrain and a TerrainCollider on the data.
		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
		{
			var go = new GameObject("Terrain");
			Terrain t = go.AddComponent<Terrain>();
			t.terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return go;
		}
	}
}
