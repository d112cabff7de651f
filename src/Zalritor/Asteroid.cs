using UnityEngine;

namespace Zalritor {
	/// <summary>A shootable rock (tag "Asteroid"): projectile hits wear its health down, then it breaks apart.</summary>
	public class Asteroid : MonoBehaviour {
		public float health = 100f;
		public GameObject breakFX;

		public void doHit(float damage) {
			if (health <= 0) return;
			health -= Mathf.Abs(damage);
			if (health > 0) return;
			if (breakFX) Instantiate(breakFX, transform.position, transform.rotation);
			Destroy(gameObject);
		}
	}
}
