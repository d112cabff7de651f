using UnityEngine;

namespace Zalritor {
	/// <summary>An entity's radar blip: hidden while the entity is frozen or dead.</summary>
	public class RadarSystem : MonoBehaviour {
		public bool isVisible = true;
	}
}
