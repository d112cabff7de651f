using System.Collections;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Builds road and intersection meshes. Declared with the members its callers use; the behaviour comes later.
	/// </summary>
	public class RoadPave {
		public static float notAssigned = float.MinValue;
		public Material roadMat;

		public void createIntersection(Intersection isect) { }
		public GameObject createIsectRoad(RoadPaveProps props) { return null; }

		public IEnumerator createRoad(RoadPaveProps props) {
			yield break;
		}
	}
}
