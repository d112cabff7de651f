using System;

namespace Zalritor {
	/// <summary>
	/// Terrain settings: the zone a tile takes its objects from, and the block world's Perlin ground.
	/// </summary>
	[Serializable]
	public class TerrainProto {
		public Zone zone;
		public int perlinIterations;
		public float altitudeCoef;
		public float perlinScale;
	}
}
