/*
 * A map generator that copies heights into a fresh matrix on the chunk's rect. When the map
 * manager has a heights array for the tile, it uses those values, and otherwise the chunk's
 * default matrix. Cells are written only when a terrain manager exists at the chunk coordinate;
 * otherwise the matrix is output without any cell written.
 */
using UnityEngine;
using System.Collections.Generic;


namespace MapMagic
{
	[System.Serializable]
	[GeneratorMenu(menu="CalviTor", name ="RoadGenerator", disengageable = true)]
	public class RoadGenerator : Generator
    {
		public Output output = new Output("Output", InoutType.Map);

        public override IEnumerable<Output> Outputs() { yield return output; }

		public override void Generate(Chunk chunk, Biome biome = null)
		{
			if (Zalritor.MapManager.s == null)
				return;
			Matrix hMat = chunk.defaultMatrix;
			// Returning here leaves the output unset for this chunk.
			if (hMat == null || chunk.stop)
				return;

			float[,] heights = Zalritor.MapManager.s.getHeightsFor(new TilePos(chunk.coord.x,chunk.coord.z));
			Coord min = hMat.rect.Min;
			Coord max = hMat.rect.Max;
			Matrix mat = new Matrix(hMat.rect);
			Matrix maskMat = new Matrix(hMat.rect);
				
			TilePos tilePos = new TilePos(chunk.coord.x, chunk.coord.z);
			Zalritor.TerrainManager tm = Zalritor.MapManager.s.getTerrainManagerAtTilePos(tilePos);

			if (tm)
			{
				foreach (Vector3 vec3 in tm.solidHeights)
				{
					int z = Mathf.RoundToInt(vec3.z) + min.x;
					int x = Mathf.RoundToInt(vec3.x) + min.z;
					try
					{
						maskMat[z, x] = -1;
					} catch
					{
					}

				}

				int s = 0;
				int r = 0;

				// The outer variable z spans the rect's x range and x spans its z range. s and r
				// are 1-based counters of those two loops.
				for (int z = min.x; z < max.x; z++)
				{
					s += 1;
					r = 0;
					for (int x = min.z; x < max.z; x++)
					{
						r += 1;

						float height = 0f;

						// general terrain

						height = hMat[z, x];

						// The external array is indexed from zero, inner counter first: the cell
						// at (min.x, min.z + 2) reads heights[2, 0].
						if (heights != null)
							height = heights[r-1, s-1];


						mat[z, x] = height;

						// road level
						if (maskMat[z, x] == -1)
							maskMat[z, x] = 0;
						else
							maskMat[z, x] = 1;

					}
				}
			}

            // applying
            if (chunk.stop) return;
            output.SetObject(chunk, mat);

        }


		public override void OnGUI()
		{
			layout.Par(20);
			output.DrawIcon(layout);
		}
	}
}
