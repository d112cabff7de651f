/*
 * Passes a height map through while setting to zero each cell named by the solidHeights points of
 * the terrain manager for the chunk's tile position. Without MapManager.s, or when the generator
 * is disabled, the input is forwarded unchanged. A null input or a stopped chunk produces no
 * output.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MapMagic;
using Zalritor;

namespace MapMagicExternalGenerators {

	[System.Serializable]
	[GeneratorMenu (menu="CalviTor", name ="RoadMask",  disengageable = true)]
	public class RoadMask : Generator
	{
		public Input input = new Input("Input", InoutType.Map, false, false);
		public Output output = new Output("Output", InoutType.Map);

		public override IEnumerable<Input> Inputs() { yield return input; }
		public override IEnumerable<Output> Outputs() { yield return output; }

		public override void Generate (Chunk chunk, Biome biome=null)
		{
			Matrix inMatrix = (Matrix)input.GetObject(chunk);
				
			//hiding from the node
			if (inMatrix == null || chunk.stop)
				return;

			if (MapManager.s == null) {
				output.SetObject(chunk, (Matrix)input.GetObject(chunk));
				return;
			}

			// Zalritor code
		if (!enabled) {
				output.SetObject(chunk, (Matrix)input.GetObject(chunk));
				return;
			}

			Coord leftBottomCoord = inMatrix.rect.Min;
			Coord rightTopCoord = inMatrix.rect.Max;

			// Works on a copy, so the input matrix itself is left unchanged.
			Matrix res = inMatrix.Copy();

			// Defining the tiles that are calculated in this thread
			TilePos tPos = new TilePos(chunk.coord.x, chunk.coord.z);
            TerrainManager mainTm = MapManager.s.getTerrainManagerAtTilePos(tPos);

			if (mainTm != null) {
				foreach (var point in mainTm.solidHeights) {
					// A point's z becomes the matrix x and its x becomes the matrix z, each
					// rounded and offset by the rect minimum; a point at (3.4, y, 7.6) with
					// minimum (100, 200) clears cell (108, 203).
					int x = Mathf.RoundToInt(point.z) + leftBottomCoord.x;
					int y = Mathf.RoundToInt(point.x) + leftBottomCoord.z;
					// Cells outside the matrix throw and the empty catch skips them, so those
					// points are ignored.
					try {
						res [x, y] = 0;
					} catch {}
					
				}
			}
		
			//returning result
			if (chunk.stop) return;
			output.SetObject(chunk, res);
		}

		public override void OnGUI ()
		{
			layout.Par(20);

			input.DrawIcon(layout, null, false, false);
			output.DrawIcon(layout, null, false);
		}
	}
}
