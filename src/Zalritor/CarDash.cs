using UnityEngine;

namespace Zalritor {
	/// <summary>The car dashboard of the HUD; flashes the turbo meter when turbo is picked up.</summary>
	public class CarDash : MonoBehaviour {
		public static CarDash s;
		public GameObject turboHighlight;
		public float highlightDuration = 1f;
		[HideInInspector] public float turboHighlightTimeLeft;

		void Awake() {
			s = this;
		}

		public void highlightTurbo() {
			turboHighlightTimeLeft = highlightDuration;
			if (turboHighlight) turboHighlight.SetActive(true);
		}

		void Update() {
			if (turboHighlightTimeLeft <= 0) return;
			turboHighlightTimeLeft -= Time.deltaTime;
			if (turboHighlightTimeLeft <= 0 && turboHighlight) turboHighlight.SetActive(false);
		}
	}
}
