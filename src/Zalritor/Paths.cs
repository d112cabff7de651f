using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The race track's path points, in driving order. Without points set in the inspector the
	/// children are taken, in sibling order. It is also the game's handle (Game.paths).
	/// </summary>
	public class Paths : MonoBehaviour {
		public static Paths s;
		public List<Transform> points = new List<Transform>();

		void Awake() {
			s = this;
			if (Game.s) Game.s.paths = this;
			if (points.Count == 0) {
				foreach (Transform child in transform) points.Add(child);
			}
		}
	}
}
