// Stands in for the TerrainStitch package's TerrainStitcher: among the given terrains it finds the ones
// that touch edge to edge (from their positions and sizes) and makes each shared seam one height, the
// mean of the two world heights, fading the change into both terrains over a few samples.
using System.Linq;
using UnityEngine;

namespace TerrainStitch
{
	public class TerrainStitcher
	{
		const int BlendSamples = 8;

		public void StitchTerrain(Terrain[] terrains)
		{
			if (terrains == null) return;
			Terrain[] list = terrains.Where(t => t != null && t.terrainData != null).Distinct().ToArray();
			// Seams across x first, then across z: shared corners stay equal on all four terrains.
			foreach (Terrain a in list)
				foreach (Terrain b in list)
					if (!ReferenceEquals(a, b) && Touch(a, b, true)) Stitch(a, b, true);
			foreach (Terrain a in list)
				foreach (Terrain b in list)
					if (!ReferenceEquals(a, b) && Touch(a, b, false)) Stitch(a, b, false);
		}

		/// Whether b lies right after a along x (acrossX) or along z, covering the same span of the other axis.
		static bool Touch(Terrain a, Terrain b, bool acrossX)
		{
			Vector3 pa = a.transform.position, pb = b.transform.position;
			Vector3 sa = a.terrainData.size, sb = b.terrainData.size;
			float tol = Mathf.Max(0.01f, 0.001f * Mathf.Max(sa.x, sa.z));
			if (acrossX)
				return Mathf.Abs(pa.x + sa.x - pb.x) <= tol && Mathf.Abs(pa.z - pb.z) <= tol && Mathf.Abs(sa.z - sb.z) <= tol;
			return Mathf.Abs(pa.z + sa.z - pb.z) <= tol && Mathf.Abs(pa.x - pb.x) <= tol && Mathf.Abs(sa.x - sb.x) <= tol;
		}

		/// Heights are [z, x]; along the seam runs i, into the terrain runs j.
		static float Get(float[,] h, bool acrossX, int i, int j) => acrossX ? h[i, j] : h[j, i];

		static void Set(float[,] h, bool acrossX, int i, int j, float v)
		{
			if (acrossX) h[i, j] = v; else h[j, i] = v;
		}

		static void Stitch(Terrain a, Terrain b, bool acrossX)
		{
			TerrainData da = a.terrainData, db = b.terrainData;
			int res = da.heightmapResolution;
			if (res < 2 || db.heightmapResolution != res) return;
			float[,] ha = da.GetHeights(0, 0, res, res), hb = db.GetHeights(0, 0, res, res);
			float ya = a.transform.position.y, yb = b.transform.position.y, sa = da.size.y, sb = db.size.y;
			if (sa <= 0 || sb <= 0) return;
			int blend = Mathf.Clamp(BlendSamples, 1, res / 2);
			for (int i = 0; i < res; i++)
			{
				float wa = ya + Get(ha, acrossX, i, res - 1) * sa, wb = yb + Get(hb, acrossX, i, 0) * sb;
				float mid = (wa + wb) * 0.5f;
				float edgeA = (mid - ya) / sa, edgeB = (mid - yb) / sb;
				float dA = edgeA - Get(ha, acrossX, i, res - 1), dB = edgeB - Get(hb, acrossX, i, 0);
				Set(ha, acrossX, i, res - 1, edgeA);
				Set(hb, acrossX, i, 0, edgeB);
				for (int d = 1; d < blend; d++)
				{
					float w = 1f - (float)d / blend;
					Set(ha, acrossX, i, res - 1 - d, Get(ha, acrossX, i, res - 1 - d) + dA * w);
					Set(hb, acrossX, i, d, Get(hb, acrossX, i, d) + dB * w);
				}
			}
			da.SetHeights(0, 0, ha);
			db.SetHeights(0, 0, hb);
		}
	}
}
