/*
 * Applies a one-off blast when the object starts. Everything with a collider inside radius is
 * pushed, Enemy-tagged entities lose health, and a random sound and a random effect prefab play.
 * Debris chunks are then spawned around the blast. The whole blast runs in Start and reads the
 * public fields once, so init only changes the outcome if it is called before Start runs, for
 * example right after Instantiate.
 */
using System;
using UnityEngine;

namespace Zalritor {
public class Explosion : MonoBehaviour {
	public GameObject[] fxPrefabs;

	public float scaleFX = 1f;
	public float force = 3000f;
	public float playerForceCoef = 0.0001f;
	public float clientForceCoef = 0.8f; // additional multiplied when player is the localPlayer
	public float radius = 50f;
	public float damageCoef = 1f;
	public float debriScale = 5f; //size of debri to leave behind. Set to 0 for no debri. Set to larger for bigger chunks
	public float gravityModifier = 0f;

	public AudioClip[] Sounds;

	Transform tf;
	GameObject fxPrefab;

	/// <summary>
	/// Velocity passed to the spawned effect, with half of it added to every debris chunk; while it
	/// is zero the effect gets no InheritVelocity.
	/// </summary>
	Vector3 inheritVel;

	void Awake(){
		tf = this.transform;
	}

	public void init(float force, float playerForceCoef, float radius, float damageCoef, Vector3 inheritVel){
		this.force = force;
		this.playerForceCoef = playerForceCoef;
		this.radius = radius;
		this.damageCoef = damageCoef;
		this.inheritVel = inheritVel;
	}

	void Start () {
		Vector3 position = transform.position;
		Collider[] colliders = Physics.OverlapSphere(position, radius);

		if(Sounds.Length > 0){
			AudioSource.PlayClipAtPoint(Sounds[UnityEngine.Random.Range(0, Sounds.Length)], transform.position);
		}

		foreach(Collider hit in colliders){

			// With the default values an Enemy root gets 3000 × 0.0001 = 0.3 and a Player root
			// gets 0.3 × 0.8 = 0.24. Any other object gets the full 3000.
			float curForce = force;
			if(hit.transform.root.tag == "Player" || hit.transform.root.tag == "Enemy"){
				curForce *= playerForceCoef;
			}

			if(hit.transform.root.tag == "Player"){
				PlayerEntity ent = hit.transform.root.GetComponent<PlayerEntity>();
				curForce *= clientForceCoef;
			}
			else if(hit.transform.root.tag == "Enemy"){
				PlayerEntity ent = hit.transform.root.GetComponent<PlayerEntity>();
				if (ent){
					// Damage is negative and follows the already reduced force: 1 × 0.3 × 0.00003
					// gives −0.000009 health.
					float dmg = -damageCoef * curForce * 0.00003f;
					ent.addHealth(dmg, PlayerEntity.InjuryCause.None);

				}
			}

			if (hit.GetComponent<Rigidbody>()) {
				hit.GetComponent<Rigidbody>().AddExplosionForce(curForce, position, radius, 1f);
			}

			if (hit.transform.root.GetComponent<Rigidbody>()) {
				hit.transform.root.GetComponent<Rigidbody>().AddExplosionForce(curForce, position, radius, 1f);
			}
		}

		if(fxPrefabs.Length > 0){
			int randomExplosionNum = UnityEngine.Random.Range(0, fxPrefabs.Length);

			if(fxPrefabs[randomExplosionNum] == null){
				print("WARNING: Prefab Missing: #"+randomExplosionNum);
				// Returning here leaves Start entirely, so no debris is spawned for this explosion
				// either.
				return;
			}

			fxPrefab = Instantiate(fxPrefabs[randomExplosionNum], transform.position + Vector3.up * scaleFX, Quaternion.identity);
			fxPrefab.transform.localScale = Vector3.one * scaleFX;

			// Parenting makes the effect one of this object's children, so the child loop below
			// also reaches it. Only direct children of each object have their particle gravity
			// changed.
			fxPrefab.transform.parent = tf;
			if(inheritVel != Vector3.zero){
				InheritVelocity iv = fxPrefab.AddComponent<InheritVelocity>();
				iv.init(inheritVel, 0.95f);
			}

			if(gravityModifier != 0f){
				if(transform.childCount > 0){
					for (int i = 0; i < transform.childCount; i++){
						GameObject go = transform.GetChild(i).gameObject;
						if(go.GetComponent<ParticleSystem>() != null)
							go.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
					}
				}
				fxPrefab.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;

				for (int i = 0; i < fxPrefab.transform.childCount; i++){
					GameObject go = fxPrefab.transform.GetChild(i).gameObject;
					if(go.GetComponent<ParticleSystem>() != null)
						go.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
				}

			}
		}


		if(debriScale > 0f){
			float dis = debriScale;

			// The chunk count is floor(2 × debriScale), so 5 gives 10 chunks. With 5, x and z fall
			// in −1.25..1.25 and y in 1.25..3.75. Size falls in 5..10, and velocity is five times
			// the offset plus half of inheritVel.
			for(int i=1; i<=Mathf.FloorToInt(dis * 2f); i++){
				Vector3 pos = ((new Vector3(UnityEngine.Random.value * dis , UnityEngine.Random.value * dis  , UnityEngine.Random.value * dis )) - (Vector3.one * dis  * 0.5f) + (Vector3.up * (dis ))) * 0.5f ;
				float size = (dis) + (UnityEngine.Random.value * dis );
				Vector3 vel = pos * 5f;
				vel += (inheritVel * 0.5f);
				Game.s.debriManager.createSkidChunk(tf.position + pos, size, vel );
			}
		}
	}
}
}
