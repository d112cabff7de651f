using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Walks a soldier along its forward at inputVertical × moveSpeed (set by the bot logic; the
	/// client's comes from the "Vertical" axis unless a first-person controller walks it), keeping its
	/// vertical speed.
	/// </summary>
	public class mgThirdPersonCharacterSimple : MonoBehaviour {
		public float moveSpeed = 6f;
		[HideInInspector] public float inputVertical;

		private Rigidbody rb;
		private PlayerEntity entity;
		private mgRigidbodyFirstPersonController walker;

		void Awake() {
			rb = GetComponent<Rigidbody>();
			entity = GetComponent<PlayerEntity>();
			walker = GetComponent<mgRigidbodyFirstPersonController>();
		}

		void FixedUpdate() {
			if (rb == null || rb.isKinematic) return;
			if (walker != null) return;
			if (entity != null && entity.player != null && entity.player.isClient) inputVertical = Input.GetAxis("Vertical");
			Vector3 v = transform.forward * (inputVertical * moveSpeed);
			rb.velocity = new Vector3(v.x, rb.velocity.y, v.z);
		}
	}
}
