using UnityEngine;

namespace Zalritor {
	/// <summary>On a "HealthBar" object: the scale of its green bar at full health.</summary>
	public class Healthbar : MonoBehaviour {
		public float scaleCoef = 1f;
	}
}
