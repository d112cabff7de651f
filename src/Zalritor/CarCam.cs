using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The client's car camera (on the player entity). Declared with the members its callers use;
	/// its behaviour comes with a later issue, so for now they do nothing.
	/// </summary>
	public class CarCam : MonoBehaviour {
		public static bool viewModeCockpit;
		public static bool viewModeAimed;
		public static Transform camHealthBarGreenTF;

		public GameObject healthBar;
		public GameObject arrowPointer;
		public Transform carTF;
		public float nearClip;

		public void init() {
		}

		public void startCam() {
		}

		public void moveCamToCar() {
		}

		public void shakeCam(float amount) {
		}

		public void updateCockpitPos() {
		}
	}
}
