using UnityEngine;

namespace Zalritor {
	/// <summary>Base of the HUD flight indicators (ModernIndicator adds its textures).</summary>
	public class Indicator : MonoBehaviour {
	}
}
