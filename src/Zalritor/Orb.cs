/*
 * Orb flies off in a random direction at spawn, is pulled toward the client's transform once near,
 * and on reaching it plays a sound, hands itself to the current entity's suckOrb and is destroyed
 * a second later.
 */
using UnityEngine;

namespace Zalritor {
	public class Orb : MonoBehaviour {
		[Header("Forces")]
		public float explodeForce = 3500;
		public float suckForce = 6000;
		public float distThresh = 4000;
		public float absorbDist = 50;
		[Range(0, 1)]
		public float damp = 0.2f;
		[Header("Benefits")]
		public float replenishHealth = 10;
		public float replenishTurbo = 10;
		[Header("Audio")]
		public AudioClip[] absorbSnds;

		Rigidbody rb;
		bool alive = true;

		void Start() {
			// Squared once so it compares directly with sqrMagnitude; 4000 becomes 16,000,000.
			distThresh *= distThresh;
			rb = GetComponent<Rigidbody>();
			rb.velocity = new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f) * explodeForce;
		}
		void FixedUpdate() {
			if (!alive) return;
			var diff = Game.s.client.tf.position - rb.position;
			var dist = diff.sqrMagnitude;
			if (dist < distThresh) {
				if (dist < absorbDist) {
					AudioSource.PlayClipAtPoint(absorbSnds[Random.Range(0, absorbSnds.Length)], rb.position);
					Game.s.client.curEntity.suckOrb(this);
					// Cleared so the orb is absorbed only once during the one-second wait before
					// die.
					alive = false;
					Invoke("die", 1);
				} else {
					rb.AddForce(diff.normalized * suckForce);
					rb.velocity *= 1-damp;
				}
			}
		}
		void die() {
			Destroy(gameObject);
		}
	}
}
