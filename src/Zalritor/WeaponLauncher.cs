/*
 * Fires one shot per shoot call. It spends ammo, drains car turbo, spawns a team-colored muzzle
 * flash and a projectile aimed at the gun's aim point, then ejects a shell casing and plays a
 * random gun sound. Awake caches the transform and the AudioSource used for sound. The Game
 * singleton, read on each shot, decides damage authority and volume.
 */
using UnityEngine;
using System;

namespace Zalritor {
	[RequireComponent(typeof(AudioSource))]
	public class WeaponLauncher : MonoBehaviour {
		public GameObject projectilePrefab;
		public bool raycastFromCamera = false;
		public bool InfinityAmmo = false;
		
		//ShellCasingBullet
		public GameObject shellObj;
		
		public GameObject Muzzle;
		public GameObject[] MuzzleColors;			
		public AudioClip[] gunSounds;
		public float turboJuiceCost = 1; 
		public int cAmmo = 10;
		public int AmmoMax = 10;
		public float ShellLifeTime = 4f;
		public float shellScale = 1.5f;
		public int ShellOutForce = 300;
		public float recoilForceMag = 0;
		public float MuzzleLifeTime = 2;
		float nextFireTime = 0;
		public float gunSoundsVol = 0.5f;
		
		GameObject target;
		AudioSource asrc;
		Transform tf;
		Game g;
		
		Collider[] entityColliders;
		void Awake(){
			tf = transform;
			if( ! asrc){
				asrc = GetComponent<AudioSource>();
				if(! asrc){
					asrc = gameObject.AddComponent<AudioSource>();
				}
				asrc.dopplerLevel = 0; // most fps game calc the doppler manually
				asrc.spatialBlend = 1;
			}
		}
		
		public void shoot(mgGun gun){
			if(gun == null){
				return;
			}
			g = Game.s;
			
			// This is the aim point in the fire point's local space, where z is its distance ahead
			// of the muzzle. It is used to drop shots aimed behind and to pull the spawn point
			// back.
			Vector3 aimDir = gun.firePoint.InverseTransformPoint(gun.aimPos);
			// For example, z=-2 with y=0.3 skips the shot, while z=-2 with y=1 still fires.
			if(aimDir.z < -1f && Mathf.Abs(aimDir.y) < 0.8f) { // never actually should be behind you but glitches, do dist from center of cam or ray from cam
				return;
			}
			// The count is reset to one so the decrement below leaves zero and the next shot
			// refills it.
			if(InfinityAmmo)
				cAmmo = 1;
			if(cAmmo > 0){
				float distToCam = Vector3.Distance(tf.position, Camera.main.transform.position);
				nextFireTime = Time.time;
				cAmmo--;
				
				if(gun.player.isInCar && gun.player.drivingCar.turboJuice > 0){
					gun.player.drivingCar.turboJuice -= turboJuiceCost;
				}
				
				// Index 0 is blue and index 1 is every other team, so a non-empty array needs two
				// entries.
				if(MuzzleColors.Length > 0){
					if(gun.player.teamName == "blue"){
						Muzzle = MuzzleColors[0];
					}
					else{
						Muzzle = MuzzleColors[1];
					}
				}
				if(Muzzle){
					GameObject muzzle = (GameObject) Instantiate(Muzzle , gun.firePoint.position, transform.rotation); 
					muzzle.transform.parent = gun.firePoint;  // for fpsmode abilities
					muzzle.transform.LookAt(gun.aimPos);
					Destroy(muzzle, MuzzleLifeTime);
				}
				
				if(projectilePrefab){
					Vector3 posFromGun = gun.firePoint.position;
					// When the aim point is under 0.4 units ahead, the spawn point moves 0.4 back
					// along the muzzle.
					if(aimDir.z < 0.4f){  // Don't want aim point to  be behind u, so scooch u behind = aim point
						posFromGun -= gun.firePoint.forward*0.4f;
					}
					GameObject pGO = (GameObject) Instantiate (projectilePrefab, posFromGun, Quaternion.identity);
					mgProjectile p = pGO.GetComponent<mgProjectile>();
					// Only the local client's or a bot's projectiles get damage authority.
					if(gun.player == g.client || gun.player.isBot){
						p.doDamage = true;
					}
					pGO.transform.LookAt( gun.aimPos, Vector3.up);
					p.fire(gun.player, pGO, raycastFromCamera && gun.player.isClient);
					
					if(gun.player.isInCar){
						gun.player.drivingCar.rb.AddForce( -pGO.transform.forward * recoilForceMag, ForceMode.Acceleration);
					}
					// Stops the projectile from colliding with the shooter's own enabled
					// colliders.
					if(p.rb != null){ //isKinematic by default
						Collider bCollider = p.rb.GetComponent<Collider>();
						Collider[] bColliders = p.player.curEntity.colliders;
						foreach(Collider ogCol in bColliders){
							if(ogCol.enabled)
								Physics.IgnoreCollision(bCollider, ogCol);
						}
					}
				}
				
				// Casings spawn only within 60 units of the main camera, inheriting the gun's
				// velocity plus a jittered push up and to the right.
				if(shellObj && distToCam < 60 ){
					Vector3 up = tf.up + tf.right;
					Vector3 pos = tf.position + up * 0.3f;
					GameObject shell = Instantiate(shellObj, tf.position + up, UnityEngine.Random.rotation) as GameObject;
					shell.transform.localScale = Vector3.one * shellScale;
					Rigidbody rb = shell.GetComponent<Rigidbody>();
					rb.velocity = gun.rb.velocity;
					rb.AddForce((up*2 + Game.getRndVector(1)) * ShellOutForce);
					Destroy(shell.gameObject, ShellLifeTime);
				}
				
				if(gunSounds.Length > 0 && asrc) {
					asrc.PlayOneShot(gunSounds[UnityEngine.Random.Range(0, gunSounds.Length)], g.sfxVol*gunSoundsVol);
				}
			}
		}
	}
}
