using UnityEngine;

namespace Zalritor.UI {
	/// <summary>
	/// The map shop panel. Declared with the members its callers use; its behaviour comes with a
	/// later issue, so for now they do nothing.
	/// </summary>
	public class BuyMapsPanel : MonoBehaviour {
		public static BuyMapsPanel s;

		public void updateBucks() {
		}
	}
}
