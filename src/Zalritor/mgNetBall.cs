/*
 * Gives Photon ownership of a networked ball to the player whose car touches it or whose
 * projectile hits it, only in multiplayer. FixedUpdate counts physics steps since the last
 * transfer, and requests within 10 steps are ignored. Sustained contact damps velocity by 2% per
 * step.
 */
using UnityEngine;

namespace Zalritor {
	public class mgNetBall : Photon.MonoBehaviour {
		Game g;
		Transform tf;
		Rigidbody rb;
		
		const float groundFrict = 0.98f;
		int cFramesSinceOwnershipTransfer;

		void Awake() {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}

		void OnCollisionEnter(Collision col) {
			if (Game.isSinglePlayer) {
				return;
			}
			
			NetCar otherCar = col.transform.root.GetComponent<NetCar>();
			if (otherCar && otherCar.netPlayer) {
				transferOwnerMaybe(otherCar.netPlayer.photonView.owner.ID);
			}
		}
		void OnCollisionStay(Collision col) {
			rb.velocity *= groundFrict;
		}
		
		public void hit(mgProjectile mgProj) {
			if (Game.isSinglePlayer) {
				return;
			}
			
			transferOwnerMaybe(mgProj.player.netPlayer.photonView.owner.ID);
		}

		void transferOwnerMaybe(int id) {
			// Also skips requests for the current owner, so the counter is not reset needlessly.
			if (cFramesSinceOwnershipTransfer < 10) {
				return;
			}
			if (photonView.ownerId == id) {
				return;
			}
			
			photonView.TransferOwnership(id);
			cFramesSinceOwnershipTransfer = 0;
		}
		
		void FixedUpdate() {
			cFramesSinceOwnershipTransfer++;
		}
	}
}
