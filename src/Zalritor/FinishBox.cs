using UnityEngine;

namespace Zalritor {
	/// <summary>The winning base's "Fireworks": activate shows its children (the effects), reset hides them again.</summary>
	public class FinishBox : MonoBehaviour {
		[HideInInspector] public bool isActivated;

		public void activate() {
			isActivated = true;
			setChildrenActive(true);
		}

		public void reset() {
			isActivated = false;
			setChildrenActive(false);
		}

		void setChildrenActive(bool b) {
			foreach (Transform child in transform) child.gameObject.SetActive(b);
		}
	}
}
