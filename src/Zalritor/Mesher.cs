using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Meshes a terrain's heightmap onto a planet cube face. Declared with the member its caller uses; the behaviour comes later.
	/// </summary>
	public class Mesher {
		public GameObject createPlanetFromTerrain(Terrain terrain, Vector3 reverseVec, Vector3 rightVec, Vector3 upVec) { return null; }
	}
}
