using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Walks a soldier along its forward at inputVertical × moveSpeed (set by the bot logic; the
	/// client's comes from the "Vertical" axis), keeping its vertical speed.
	/// </summary>
	public class mgThirdPersonCharacterSimple : MonoBehaviour {
		public float moveSpeed = 6f;
		[HideInInspector] public float inputVertical;

		private Rigidbody rb;
		private PlayerEntity entity;

		void Awake() {
			rb = GetComponent<Rigidbody>();
			entity = GetComponent<PlayerEntity>();
		}

		void FixedUpdate() {
			if (rb == null || rb.isKinematic) return;
			if (entity != null && entity.player != null && entity.player.isClient) inputVertical = Input.GetAxis("Vertical");
			Vector3 v = transform.forward * (inputVertical * moveSpeed);
			rb.velocity = new Vector3(v.x, rb.velocity.y, v.z);
		}
	}
}
