/*
 * Fires a projectile from the root vehicle when the right mouse button is pressed while that
 * vehicle's PlayerEntity is active. beginLaunch restarts the animation, spawns the projectile and
 * schedules ReleaseProjectile after releaseTimeProjectile seconds. Until the release, Update holds
 * the projectile at launchPos with zero velocity. Once the animation stops playing, Update clears
 * the flags so another launch can begin.
 */
using UnityEngine;

namespace Zalritor {
	public class Catapult : MonoBehaviour {
		public Animation anim;
		public float releaseTimeProjectile = 3;
		public GameObject projectileObj;
		public Transform launchPos;
		public float launchForce = 10;
		public Vector3 launchForceDirect = Vector3.zero;
		bool isLaunchable = true;

		bool isLaunching = false;
		bool projectileReleased = false;
		bool isLookAtCamProjectile = false;

		GameObject launchingProjectile;

		PlayerEntity car;

		void Start(){
			car = transform.root.GetComponent<PlayerEntity> ();
		}
		void Update () {
			if(!car.isActive) {
				return;
			}

			// The right button only starts a launch while isLaunchable is true, so no new launch
			// can begin until the animation has finished and the else branch resets the flags.
			if (isLaunchable && Input.GetMouseButtonDown (1)) {

				beginLaunch ();

			} else if (!anim.isPlaying) {

				isLaunching = false;
				projectileReleased = false;
				isLaunchable = true;
			}

			// Pinning the projectile to launchPos and zeroing its velocity every frame keeps
			// physics from moving it before release.
			if (isLaunching && !projectileReleased && launchingProjectile!=null) {
				launchingProjectile.transform.position = launchPos.position;
				launchingProjectile.transform.rotation = launchPos.rotation;
				if(isLookAtCamProjectile){
					launchingProjectile.transform.LookAt (Camera.main.transform.position);
				}
				launchingProjectile.GetComponent<Rigidbody>().velocity = new Vector3 (0, 0, 0);
			}
		}

		void beginLaunch(){
			isLaunchable = false;
			projectileReleased = false;
			isLaunching = true;
			anim.Stop ();
			anim.Play ();
			launchingProjectile = Instantiate (projectileObj, launchPos.position, launchPos.rotation) as GameObject;
			// ReleaseProjectile runs by name after the delay. If the projectile was destroyed in
			// the meantime, the release is still marked as done.
			Invoke ("ReleaseProjectile", releaseTimeProjectile);

			// About half of the launches aim launchPos at the main camera. The rest turn it a
			// further 5 to 59 degrees about Y, relative to wherever it already points.
			if (Random.Range (0f, 1f) > 0.5f) {
				launchPos.LookAt (Camera.main.transform.position, Vector3.up);
			} else {
				launchPos.Rotate (0, Random.Range (5, 60), 0);
			}
		}
		void ReleaseProjectile(){
			if (launchingProjectile != null) {
				// The projectile first takes the vehicle's velocity. Scaling the force by the
				// projectile's own mass then gives the same push for light and heavy projectiles.
				launchingProjectile.GetComponent<Rigidbody> ().velocity = transform.root.GetComponent<Rigidbody>().velocity;
				launchingProjectile.GetComponent<Rigidbody> ().AddForce ((launchForceDirect + transform.root.forward) * launchingProjectile.GetComponent<Rigidbody> ().mass * launchForce);
				launchingProjectile.GetComponent<Rigidbody> ().AddTorque (new Vector3 (Random.Range (0f, 1000f), 0, 0));

				// Mines only begin checking for nearby enemies once they are released.
				if (launchingProjectile.GetComponent <ExplosiveMine> ()) {
					launchingProjectile.GetComponent <ExplosiveMine> ().startCheckingAreaEnemies ();
				}
			}
			projectileReleased = true;
			isLaunching = false;
		}
	}
}
