using UnityEngine;

namespace Zalritor {
	/// <summary>A free-form tag string for scene objects (e.g. "jet" on a pick-up spawn point).</summary>
	public class TypeTag : MonoBehaviour {
		public string ttag = "";
	}
}
