using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Transparency of a force field: setAlpha flashes it to an alpha that then fades back to the
	/// original alpha (set by the "setOrigAlpha" message).
	/// </summary>
	public class FadeShader : MonoBehaviour {
		public float fadeSpeed = 1f;
		[HideInInspector] public float origAlpha = 1f;
		[HideInInspector] public float curAlpha = 1f;
		private Renderer rend;

		void Awake() {
			rend = GetComponent<Renderer>();
			if (rend) origAlpha = curAlpha = rend.material.color.a;
		}

		public void setOrigAlpha(float a) {
			origAlpha = a;
			setAlpha(a);
		}

		public void setAlpha(float a) {
			curAlpha = a;
			applyAlpha();
		}

		void Update() {
			if (curAlpha == origAlpha) return;
			curAlpha = Mathf.MoveTowards(curAlpha, origAlpha, fadeSpeed * Time.deltaTime);
			applyAlpha();
		}

		void applyAlpha() {
			if (!rend) return;
			Color c = rend.material.color;
			c.a = curAlpha;
			rend.material.color = c;
		}
	}
}
