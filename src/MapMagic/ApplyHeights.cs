/*
 * Builds a square float height array one cell larger than the incoming map, or the chunk's default
 * matrix if nothing is connected, indexed [z, x]. The extra row and column are extrapolated from
 * the last two samples, then each border is averaged along its length. The array is queued on
 * chunk.apply under HeightOutput and also stored on the terrain manager found at the chunk's
 * coordinate, if there is one.
 */
using UnityEngine;

namespace MapMagic
{
    [System.Serializable]
    [GeneratorMenu(menu = "CalviTor", name ="ApplyHeights", disengageable = true)]
    public class ApplyHeights : HeightOutput
	{
		public override void Generate(Chunk chunk, Biome biome = null)
		{
			MapMagic.Matrix src = (Matrix)input.GetObject(chunk);
			
			if (chunk.stop)
				return;
			if(src == null)
                src = chunk.defaultMatrix;
                 

			// Both dimensions come from size.x, so a square rect is expected.
			int ts1 = src.rect.size.x+1;

			float[,] outMatrix = new float[ts1,ts1];
			
			for(int x=0; x<src.rect.size.x; x++)
				for(int z=0; z<src.rect.size.z; z++)
					outMatrix[z,x] = src[x + src.rect.offset.x, z + src.rect.offset.z];
			
			for(int x=0; x<src.rect.size.x; x++)
			{
				float yln = src[x + src.rect.offset.x, src.rect.size.z-2 + src.rect.offset.z];
				float yl = src[x + src.rect.offset.x, src.rect.size.z-1 + src.rect.offset.z];
				// Linear extrapolation one step past the last row: with yln 0.4 and yl 0.5, yd is
				// 0.5 - (0.4 - 0.5) = 0.6; at least two rows are needed.
				float yd = yl - (yln - yl);
				
				outMatrix[src.rect.size.z, x] = yd;
			}
			
			for(int z=0; z<src.rect.size.z; z++)
			{
				float ylp = src[src.rect.size.x-2 + src.rect.offset.x, z + src.rect.offset.z];
				float yl = src[src.rect.size.x-1 + src.rect.offset.x, z + src.rect.offset.z];
				float yd = yl - (ylp - yl);
				
				outMatrix[z, src.rect.size.x] = yd;
			}

			// The far corner copies the last source cell instead of being extrapolated.
			outMatrix[src.rect.size.z, src.rect.size.x] = src[src.rect.size.x + src.rect.offset.x - 1, src.rect.size.z + src.rect.offset.z - 1];
			
			// Smoothing runs in place, so cell i averages the already smoothed cell i-1 with the
			// unsmoothed cell i+1; the four corners are never touched.
			for(int i=1; i<ts1-1; i++)
			{
				outMatrix[i,0] = (outMatrix[i-1,0] + outMatrix[i+1,0])/2f;
				outMatrix[i,ts1-1] = (outMatrix[i-1,ts1-1] + outMatrix[i+1,ts1-1])/2f;
			}
			
			for(int i=1; i<ts1-1; i++)
			{
				outMatrix[0,i] = (outMatrix[0,i-1] + outMatrix[0,i+1])/2f;
				outMatrix[ts1-1,i] = (outMatrix[ts1-1,i-1] + outMatrix[ts1-1,i+1])/2f;
			}

			if (chunk.stop) return;

			chunk.apply.CheckAdd(typeof(HeightOutput), outMatrix, true);

            TilePos tilePos = new TilePos(chunk.coord.x, chunk.coord.z);
            Zalritor.TerrainManager tm = Zalritor.MapManager.s.getTerrainManagerAtTilePos(tilePos);
            if (tm != null)
            {
                tm.allHeights = outMatrix;
                Debug.Log("APPLIED!");
            }
            else
            {
                Debug.Log("Terrain Manager missing! "+ tilePos);
            }
        }
    }
}
