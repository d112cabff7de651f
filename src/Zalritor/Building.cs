/*
 * Tracks a building's health and, when it reaches zero, hides the building's own meshes and
 * colliders, swaps in a detached piece that the Exploder library breaks apart, and reports the
 * loss to GameManagerDefend. Damage and healing enter through addHealth, and isActive keeps the
 * explosion to one run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class Building : MonoBehaviour
	{
		public float size = 50f;
		public float rotateY;
		public bool isActive = true;
		public float health = 100f;
		public bool isVictimHome;
		public float distFromRoad = 120f;

		[HideInInspector]
		public Transform tf;
		[HideInInspector]
		public int idNum;

		private HealthManager healthManager;

		void Awake()
		{
			tf = transform;
			healthManager = GetComponent<HealthManager>();
		}

		public void setIDnum(int num)
		{
			idNum = num;
		}

		public void addHealth(float add)
		{
			if (!healthManager) return;
			
			// Each unit passed in counts four times, so addHealth(-5) takes 100 to 80. Explode is
			// called on every change that leaves health at or below zero, but it acts only while
			// isActive is still set.
			health += add*4;
			healthManager.updateHealth(health);
			if (health <= 0) {
				explode();
			}
		}

		void explode()
		{
			if (!isActive) return;
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var mr in meshRenderers) {
				mr.enabled = false;
			}
			
			Collider[] colliders = GetComponentsInChildren<Collider>();
			foreach (var col in colliders) {
				col.enabled = false;
			}

			// A child named Exploder must hold an ExploderObject whose first child is the
			// replacement piece that gets activated below.
			Transform t = transform.Find("Exploder");
			Vector3 meshPos = transform.position;
			Quaternion meshRot = transform.rotation;
			Exploder.ExploderObject expObject = t.GetComponent<Exploder.ExploderObject>();
			GameObject newExplosion = expObject.transform.GetChild(0).gameObject;
			// Scale and offset are read while the piece is still parented, so after it is detached
			// it keeps its world size and its place relative to the building.
			Vector3 expPieceScale = newExplosion.transform.lossyScale;
			newExplosion.tag = "Exploder";
			Quaternion initialRot = newExplosion.transform.localRotation;
			Vector3 initialPos = newExplosion.transform.position-transform.position;
			newExplosion.SetActive(true);

			newExplosion.transform.parent = null;
			newExplosion.transform.localScale = expPieceScale;
			newExplosion.transform.position = meshPos+initialPos;
			newExplosion.transform.rotation = meshRot;
			// Rotate works in the piece's own space here, so its original local rotation is
			// layered on top of the building's rotation.
			newExplosion.transform.Rotate(initialRot.eulerAngles);
			newExplosion.GetComponent<Rigidbody>().velocity = Vector3.up * expObject.Force / 3f;
			
			expObject.ExplodeObject(newExplosion);

			GameManagerDefend.s.destroyVictimHome(this);
			isActive = false;
		}

		public static Building getClosestBuilding(Vector3 pos, Building[] objs)
		{
			float closestDist = Mathf.Infinity;
			Building ret = null;
			for (int i = 0; i < objs.Length; i++) {
				// Squared distances keep the same order without a square root. An empty array
				// returns null, and on a tie the earlier entry wins.
				float dist = (pos-objs[i].transform.position).sqrMagnitude;
				if (dist < closestDist) {
					closestDist = dist;
					ret = objs[i];
				}
			}
			return ret;
		}

	}
}
