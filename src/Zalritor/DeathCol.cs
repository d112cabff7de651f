/*
 * Any collision with an object under a PlayerEntity deals 1000 damage, with no injury cause.
 */
using UnityEngine;

namespace Zalritor {
	public class DeathCol : MonoBehaviour {
		void OnCollisionEnter (Collision col) {
			var pe = col.transform.GetComponentInParent<PlayerEntity> ();
			if (pe) {
				pe.addHealth (-1000,PlayerEntity.InjuryCause.None);
			}
		}
	}
}
